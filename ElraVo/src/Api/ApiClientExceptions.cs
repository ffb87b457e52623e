using System;
using System.Net.Http;
using ElraVo.Models;

namespace ElraVo.Api
{
    /// <summary>
    /// Root of every error the API clients raise, so callers can catch them all in one clause.
    /// </summary>
    public class ApiClientException : Exception
    {
        public ApiClientException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    /// <summary>
    /// The server could not be reached, or it did not answer within the timeout.
    /// </summary>
    public class NetworkException : ApiClientException
    {
        public NetworkException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The server answered with a status outside 2xx. The more specific statuses derive from this
    /// type, so callers catch them before it.
    /// </summary>
    public class RequestException : ApiClientException
    {
        public string ResourceUrl { get; }
        public HttpResponseMessage Response { get; }

        /// <summary>
        /// The raw response body, which carries the error code and meta; null on exceptions made
        /// from another RequestException.
        /// </summary>
        public string ResponseString { get; }

        public RequestException(string resourceUrl, string message, HttpResponseMessage response,
                                string responseString = null) : base(message)
        {
            ResourceUrl = resourceUrl;
            Response = response;
            ResponseString = responseString;
        }
    }

    /// <summary>
    /// HTTP 401: the token is missing or no longer valid.
    /// </summary>
    public class UnauthorizedException : RequestException
    {
        public UnauthorizedException(string resourceUrl, string message, HttpResponseMessage response,
                                     string responseString) : base(resourceUrl, message, response, responseString) { }
    }

    /// <summary>
    /// HTTP 503: the server is down for maintenance.
    /// </summary>
    public class MaintenanceModeException : RequestException
    {
        public MaintenanceModeException(string resourceUrl, string message, HttpResponseMessage response,
                                        string responseString) : base(resourceUrl, message, response, responseString) { }
    }

    /// <summary>
    /// HTTP 429: the server throttles this client.
    /// </summary>
    public class TooManyRequestsException : RequestException
    {
        public TooManyRequestsException(string resourceUrl, string message, HttpResponseMessage response,
                                        string responseString) : base(resourceUrl, message, response, responseString) { }
    }

    /// <summary>
    /// HTTP 412 on a treatment session: the stimulation limit is exceeded.
    /// </summary>
    public class StimulationLimitExceededException : RequestException
    {
        public StimulationLimitExceededException(string resourceUrl, string message, HttpResponseMessage response)
            : base(resourceUrl, message, response) { }
    }

    /// <summary>
    /// HTTP 403 "stimulation-blocked" from the stimulation init; ErrorMeta tells why.
    /// </summary>
    public class StimulationBlockedException : RequestException
    {
        public InitStimulationErrorMetaModel ErrorMeta { get; }

        public StimulationBlockedException(string resourceUrl, string message, HttpResponseMessage response,
                                           InitStimulationErrorMetaModel errorMeta) : base(resourceUrl, message, response)
        {
            ErrorMeta = errorMeta;
        }
    }

    /// <summary>
    /// A refused activation code, with the server's error code and meta.
    /// </summary>
    public class LicenseException : RequestException
    {
        public string ErrorCode { get; }
        public RegisterLicenseOwnerErrorMetaModel ErrorMeta { get; }

        public LicenseException(string resourceUrl, string message, HttpResponseMessage response,
                                string errorCode, RegisterLicenseOwnerErrorMetaModel errorMeta) : base(resourceUrl, message, response)
        {
            ErrorCode = errorCode;
            ErrorMeta = errorMeta;
        }
    }

    /// <summary>
    /// A refused answer to a licence member invitation, with the server's error code and meta.
    /// </summary>
    public class LicenseInvitationException : RequestException
    {
        public string ErrorCode { get; }
        public LicenseInvitationErrorMetaModel ErrorMeta { get; }

        public LicenseInvitationException(string resourceUrl, string message, HttpResponseMessage response,
                                          string errorCode, LicenseInvitationErrorMetaModel errorMeta) : base(resourceUrl, message, response)
        {
            ErrorCode = errorCode;
            ErrorMeta = errorMeta;
        }
    }
}
