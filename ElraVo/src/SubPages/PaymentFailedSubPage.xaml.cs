/*
 * Shows a payment-failure screen with two actions, each opening a caller-supplied URL in the
 * browser behind the exit warning and then dismissing the page; the back buttons stay enabled as
 * another way out.
 */
using System;
using ElraVo.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentFailedSubPage : BaseSubPage
	{
        private string orderUrl;
        private string cancellationUrl;

        public PaymentFailedSubPage (string orderUrl, string cancellationUrl)
		{
            InitializeComponent ();

            this.orderUrl = orderUrl;
            this.cancellationUrl = cancellationUrl;

            Title = Localization.Lang.PaymentFailedPage_Title;
            ShowToolbarMenuButton = false;
            ShowToolbarBackButton = true;
            AllowNativeBackButton = true;
        }

        private async void UpdateButton_Clicked(object sender, EventArgs e)
        {
            // When HasValue reports no order URL, the tap is ignored and the page stays open.
            if (!orderUrl.HasValue())
                return;

            // The browser call is passed to the exit warning; once the browser has opened, this page
            // closes, and the app keeps running.
            await ExitWarning.ExecuteWithExitWarning(async () => { await BrowserUtils.OpenAsync(orderUrl); await Dismiss(); });
        }

        private async void CancelFormLabel_Clicked(object sender, EventArgs e)
        {
            if (!cancellationUrl.HasValue())
                return;

            // The cancellation link works like the update button, and Dismiss runs only after
            // OpenAsync has completed inside the warning callback.
            await ExitWarning.ExecuteWithExitWarning(async () => { await BrowserUtils.OpenAsync(cancellationUrl); await Dismiss(); });
        }
    }
}
