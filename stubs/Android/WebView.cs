// Stand-in for the Android Forms WebView renderer: loads a URL source over HTTP with Navigating and Navigated, and answers "document.title" from the loaded page; there is no script engine here, so other scripts answer null.
using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Host;

namespace Xamarin.Forms.Platform.Android
{
	sealed class FormsWebView
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
		readonly WebView view;
		string document;

		internal FormsWebView(WebView view)
		{
			this.view = view;
			view.PropertyChanged += (sender, e) => {
				if (e.PropertyName == WebView.SourceProperty.PropertyName)
					Load();
			};
			((IWebViewController)view).EvaluateJavaScriptRequested += Evaluate;
			Load();
		}

		void Load()
		{
			var controller = (IWebViewController)view;
			var source = view.Source;
			document = (source as HtmlWebViewSource)?.Html;
			if (source is not UrlWebViewSource { Url: string url })
				return;
			var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
			controller.SendNavigating(navigating);
			if (navigating.Cancel)
				return;
			Task.Run(async () => {
				string html = null;
				try {
					html = await http.GetStringAsync(url);
				}
				catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is InvalidOperationException) {
				}
				AndroidHost.Post(() => {
					if (view.Source != source)
						return;
					document = html;
					controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url,
						html == null ? WebNavigationResult.Failure : WebNavigationResult.Success));
				});
			});
		}

		/// <summary>
		/// Unlike the real WebView, which runs the script in the page, this reads the title by
		/// regex from fetched markup; page scripts never run, so a title they set is missed.
		/// </summary>
		Task<string> Evaluate(string script) => Task.FromResult(script.Trim().TrimEnd(';') == "document.title" && document != null
			? WebUtility.HtmlDecode(Regex.Match(document, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value)
			: null);
	}
}
