/*
 * Web view that plays one YouTube video through the iframe player API and turns the player's
 * callbacks into .NET events. LoadAndPlayVideo builds the player options, and LoadPlayer writes
 * them as JSON into an embedded HTML template that is shown as inline HTML. The page reports back
 * by navigating to ytplayer URLs. The Navigating handler intercepts and cancels these and parses
 * them into ready, state-change and error callbacks. Play, Pause, SeekTo, SetFontSize and
 * GetDuration control the loaded page by running JavaScript against its player object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ElraVo.Utils;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace ElraVo.Views
{
    public class YouTubeWebView : WebView
    {
        public event Action VideoStarted;
        public event Action VideoPaused;
        public event Action VideoEnded;

        /// <summary>
        /// Named player states. GetPlayerStateFromString maps the player's numeric state strings
        /// onto them, so the enum values do not equal those strings.
        /// </summary>
        private enum PlayerState
        {
            Unstarted = 0,
            Ended = 1,
            Playing = 2,
            Paused = 3,
            Buffering = 4,
            Queued = 5,
            Unknown = 6
        }

        public YouTubeWebView()
        {
            Navigating += VideoWebViewOnNavigating;
        }

        public void LoadAndPlayVideo(string videoId)
        {
            // An id for which HasValue is false loads nothing and leaves the current source in
            // place.
            if (!videoId.HasValue())
            {
                return;
            }

            // Player options for the iframe API: autoplay with no controls, inline playback, and
            // captions forced on in the app's current language.
            var playerVars = new Dictionary<string, object>
            {
                { "controls", 0 },
                { "playsinline", 1 },
                { "disablekb", 1 },
                { "autohide", 1 },
                { "modestbranding", 1 },
                { "cc_load_policy", 1 },
                { "cc_lang_pref", App.AppManager.Language },
                { "iv_load_policy", 3 },
                { "enablejsapi", 1 },
                { "showinfo", 0 },
                { "autoplay", 1 },
                { "rel", 0 }
            };

            var playerParams = new Dictionary<string, object>
            {
                { "videoId", videoId },
                { "playerVars", playerVars }
            };

            LoadPlayer(playerParams);
        }

        public async Task Play()
        {
            await EvaluateJavaScriptAsync("player.playVideo();");
        }

        public async Task Pause()
        {
            await EvaluateJavaScriptAsync("player.pauseVideo();");
        }

        public async Task SeekTo(double seekToSeconds)
        {
            // Invariant culture keeps a decimal point in the script, so 12.5 is written as 12.5
            // and not as 12,5 under a comma-decimal culture.
            await EvaluateJavaScriptAsync($"player.seekTo({seekToSeconds.ToString(CultureInfo.InvariantCulture)}, true);");
        }

        public async Task SetFontSize(int value)
        {
            await EvaluateJavaScriptAsync($"player.setOption('captions', 'fontSize', {value});");
        }

        public async Task<double> GetDuration()
        {
            var response = await EvaluateJavaScriptAsync("player.getDuration();");

            try
            {
                // Any parse failure, including a null or non-numeric script result, returns 0
                // instead of throwing.
                return double.Parse(response, CultureInfo.InvariantCulture);
            }

            catch (Exception)
            {
                return 0;
            }
        }

        private void LoadPlayer(Dictionary<string, object> playerParams)
        {
            // Binds each player event to the JavaScript function of the given name in the template
            // page.
            var events = new Dictionary<string, string>
            {
                { "onReady", "onReady" },
                { "onStateChange", "onStateChange" },
                { "onPlaybackQualityChange", "onPlaybackQualityChange" },
                { "onError", "onPlayerError" }
            };

            // Copied so that the caller's dictionary does not gain the events entry.
            var playerVariables = new Dictionary<string, object>(playerParams);

            playerVariables.Add("events", events);

            var htmlSrcString = ResourceUtils.LoadString("ElraVo.Resources.YTPlayerView-iframe-player.html");

            var playerVarsJson = JsonConvert.SerializeObject(playerVariables);

            // The whole options object, events included, replaces the %%jsontemp%% marker in the
            // template.
            var finalSource = htmlSrcString.Replace("%%jsontemp%%", playerVarsJson);

            Source = new HtmlWebViewSource
            {
                Html = finalSource
            };
        }

        private void VideoWebViewOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            var url = new Uri(e.Url);
            // Stays false for ytplayer callbacks, so those navigations are cancelled after being
            // handled. http and https are allowed only when the regex matches, and any other
            // scheme is allowed.
            var canReceiveCallback = false;

            switch (url.Scheme)
            {
                case "ytplayer":
                    NotifyDelegateOfYouTubeCallbackUrl(url);
                    break;

                case "http":
                case "https":
                    canReceiveCallback = HandleHttpNavigationToUrl(e.Url);
                    break;

                default:
                    canReceiveCallback = true;
                    break;
            }

            e.Cancel = !canReceiveCallback;
        }

        /// <summary>
        /// YouTube Callbacks
        /// </summary>
        private void NotifyDelegateOfYouTubeCallbackUrl(Uri url)
        {
            var action = url.Host;
            var queryString = url.Query;
            // Empty by default; a callback without a query reaches only the onready branch safely.
            var data = new string[0];

            if (!string.IsNullOrEmpty(queryString))
            {
                data = queryString.Split(new char[] { '=' });
            }

            if (action == "onready")
            {
                OnPlayerViewReady();
                return;
            }
            if (action == "onstatechange")
            {
                OnPlayerStateChanged(GetPlayerStateFromString(data[1]));
                return;
            }
            if (action == "onerror")
            {
                LogPlayerError(data[1]);
            }
        }

        private bool HandleHttpNavigationToUrl(string url)
        {
            var myRegex = new Regex("^http(s)://(www.)youtube.com/embed/(.*)$", RegexOptions.IgnoreCase);

            return myRegex.IsMatch(url);
        }

        private static PlayerState GetPlayerStateFromString(string stateString)
        {
            // -1 maps to Unstarted and 0 to Ended; any string not listed, including 4, becomes
            // Unknown.
            return stateString switch
            {
                "-1" => PlayerState.Unstarted,
                "0" => PlayerState.Ended,
                "1" => PlayerState.Playing,
                "2" => PlayerState.Paused,
                "3" => PlayerState.Buffering,
                "5" => PlayerState.Queued,
                _ => PlayerState.Unknown,
            };
        }

        private void LogPlayerError(string errorString)
        {
            var error = string.Empty;

            switch (errorString)
            {
                case "2":
                    error = "InvalidParamError";
                    break;
                case "5":
                    error = "Html5Error";
                    break;
                case "101":
                    error = "NotEmbeddableError";
                    break;
                case "100":
                    error = "VideoNotFoundError";
                    break;
                case "105":
                    error = "CannotFindVideoError";
                    break;
                default:
                    error = "ErrorUnknown";
                    break;
            }
        }

        private void OnPlayerViewReady()
        {
            // The Task from Play is not awaited, so this handler returns before the script has
            // run.
            Play();
        }

        private void OnPlayerStateChanged(PlayerState playerState)
        {
            // Only Playing, Paused and Ended raise events; Buffering, Queued, Unstarted and
            // Unknown are ignored.
            switch (playerState)
            {
                case PlayerState.Playing:
                    VideoStarted?.Invoke();
                    break;

                case PlayerState.Paused:
                    VideoPaused?.Invoke();
                    break;

                case PlayerState.Ended:
                    VideoEnded?.Invoke();
                    break;
            }
        }
    }
}
