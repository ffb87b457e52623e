// Stand-in for Microsoft.AppCenter (+ Analytics, Crashes): nothing is sent; what the app hands in is kept here for the host and tests to read.
namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static string AppSecret { get; private set; }

        public static Type[] Services { get; private set; } = Array.Empty<Type>();

        public static string UserId { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            Services = services;
        }

        public static void SetUserId(string userId)
        {
            UserId = userId;
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// Only named as a service to start; the app tracks its events through Segment.
    /// </summary>
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>
        /// Every tracked error with its properties, oldest first. Lock it while reading.
        /// </summary>
        public static readonly List<(Exception Exception, IDictionary<string, string> Properties)> Errors = new();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (Errors)
                Errors.Add((exception, properties));
        }
    }
}
