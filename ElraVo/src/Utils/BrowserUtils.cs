using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraVo.Utils
{
    public static class BrowserUtils
    {
        /// <summary>
        /// Open a URL in the default installed browser with URL validation.
        /// </summary>
        /// <param name="url">The URL for open.</param>
        public static Task OpenAsync(string url)
        {
            // new Uri throws UriFormatException for a malformed string before any browser call,
            // and that exception is not caught below.
            return OpenAsync(new Uri(url));
        }

        /// <summary>
        /// Open a URI in the default installed browser with URI validation.
        /// </summary>
        /// <param name="url">The URI for open.</param>
        public static Task OpenAsync(Uri url)
        {
            try
            {
                // iOS uses the system-preferred in-app browser, Android the external browser app;
                // any other platform throws.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        return Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);

                    case Device.Android:
                        return Browser.OpenAsync(url, BrowserLaunchMode.External);

                    default:
                        // PlatformNotSupportedException is not a FeatureNotSupportedException, so
                        // it escapes the catch below.
                        throw new PlatformNotSupportedException();
                }
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                System.Console.WriteLine(fbsEx.Message);
                // sending any exception to insights here. defect #10,175
                App.AppManager.TrackingManager.TrackError(fbsEx, true);
                // The failure is logged and tracked, then swallowed, so callers awaiting this see
                // success.
                return Task.CompletedTask;
            }
        }
    }
}
