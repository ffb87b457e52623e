/*
 * Sends the entered email to the API as a license member invite, then raises InviteSent and slides
 * this sub page away; if the API call fails, it shows an alert and dismisses without animation.
 */
using System;
using System.Runtime.CompilerServices;
using ElraVo.Api;
using ElraVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Licensing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddHeadsetAccountMemberSubPage : BaseSubPage
    {
        public event Action InviteSent;
        
        public AddHeadsetAccountMemberSubPage()
        {
            InitializeComponent();

            ShowToolbarCloseButton = true;
            ShowToolbarMenuButton = false;

            // Send starts disabled, and EmailEntry_TextChanged enables it once the entry holds any
            // text.
            SendButton.IsEnabled = false;
        }

        void EmailEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            SendButton.IsEnabled = EmailEntry.Text?.Length > 0;
        }

        void EmailEntry_Completed(object sender, EventArgs e)
        {
            // Pressing return reuses the Send path even while the button is disabled.
            SendButton_Clicked(sender, e);
        }

        async void SendButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var licenseKey = EmailEntry.Text?.Trim()
                                     .ToLower() ?? "";

                SendButton.IsActivityIndicatorVisible = true;

                await App.AppManager.MainApiClient.InviteLicenseMember(licenseKey);

                // Subscribers are notified before the page is dismissed.
                InviteSent?.Invoke();
                ParentContainer?.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
            }
            catch (ApiClientException ex)
            {
                SendButton.IsActivityIndicatorVisible = true;
                // Only ApiClientException is handled here.
                await Alert.ShowFromException(ex);

                ParentContainer?.DismissCurrentSubPage(SubPageTransition.None);
            }
        }
    }
}
