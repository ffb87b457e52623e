// Stand-in for Microsoft.AppCenter (+ Analytics, Crashes): nothing is sent.
namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }

        public static void SetUserId(string userId)
        {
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
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
        }
    }
}
