using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
    /// <summary>
    /// Page to display information on low adherence with tips on how to improve it
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdherenceAlertSubPage : BaseSubPage
    {
        /// <summary>
        /// Toolbar shows only a back button, so leaving this page returns to the screen that opened
        /// it rather than to the menu.
        /// </summary>
        public AdherenceAlertSubPage()
        {
            InitializeComponent();
            
            Title = Localization.Lang.AdherenceAlertPage_Title;
            
            ShowToolbarMenuButton = false;
            ShowToolbarBackButton = true;
        }

        
        // This has to be async void as it's an event handler
        async void TipsLabel_Clicked(object sender, EventArgs e)
        {
            // The browser opens only through the exit warning, so the user is told they are
            // leaving the app before it happens.
            await ExitWarning.ExecuteWithExitWarning(() => Utils.BrowserUtils.OpenAsync("https://vendor.example/home/stick-with-it/"));
        }


        // This has to be async void as it's an event handler
        async void FaqLabel_Clicked(object sender, EventArgs e)
        {
            await ExitWarning.ExecuteWithExitWarning(() => Utils.BrowserUtils.OpenAsync("https://support.vendor.example/support/home"));
        }
    }
}
