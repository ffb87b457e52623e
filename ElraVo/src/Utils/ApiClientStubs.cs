using System.Collections.Generic;
using System.Net;

namespace ElraVo.Utils
{
    /// <summary>
    /// Every member answers as if no stub exists, so callers always take the real request path.
    /// </summary>
    public static class ApiClientStubs
    {
        static readonly Dictionary<string, string> responses = new Dictionary<string, string>();
        static readonly Dictionary<string, HttpStatusCode> statusCodes = new Dictionary<string, HttpStatusCode>();

        /// <summary>
        /// Always false regardless of the URL, so GetResponse and GetStatusCode are never reached
        /// through a HasStub check.
        /// </summary>
        public static bool HasStub(string resourceUrl)
        {
            return false; // Disable the usage of stubs. There are no known stubs
        }

        public static string GetResponse(string resourceUrl)
        {
            return "";
        }

        public static HttpStatusCode GetStatusCode(string resourceUrl)
        {
            return HttpStatusCode.OK; // There are no  known stubs
        }

    }
}
