/*
 * Shows a finished-session screen whose toolbar and native back navigation are turned off, so
 * leaving goes through its close button, and which offers an optional share action that is also
 * tracked.
 */
using System;
using ElraVo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinishedSessionSubPage : BaseSubPage
    {
		string sessionKey;
		string sessionId;

		public FinishedSessionSubPage(string sessionKey, string sessionId)
        {
            InitializeComponent();
			this.sessionKey = sessionKey;
			this.sessionId = sessionId;
			ShowToolbarBackButton = false;
			ShowToolbarMenuButton = false;
			ShowToolbarBackButton = false;
			AllowNativeBackButton = false;
			Title = Localization.Lang.FinishedSessionSubPage_Title;
        }

		public override void OnAppearing()
		{
			base.OnAppearing();

			// The share prompt appears only when the config allows sharing and the session key is
			// not the treatment-tracking one.
			var shouldShow = Config.ShowShareButton && sessionKey != "ses-treatment-tracking";

			MessageLabel.IsVisible = shouldShow;
			ShareButton.IsVisible = shouldShow;
		}

		/// <summary>
		/// Matches on the session id, not the key, so the same key can recur across different
		/// sessions.
		/// </summary>
		public override bool IsTreatmentSessionPage(string treatmentSessionId)
		{
			return sessionId == treatmentSessionId;
		}

		private async void CloseSessionButton_Clicked(object sender, EventArgs e)
        {
			await Dismiss(SubPageTransition.SlideHorizontal);
		}

		private async void ShareButton_Clicked(object sender, EventArgs e)
		{
			await ExitWarning.ExecuteWithExitWarning(() =>
			{
				return Share.RequestAsync(new ShareTextRequest()
				{
					Text = Localization.Lang.SharedMessage,
					Uri = Localization.Lang.WebsiteAppUrl,
				});
			}, false, true);

			// Tracking runs after the wrapped share call has been awaited.
			App.AppManager.TrackingManager.TrackShareAppClicked();
		}
	}
}
