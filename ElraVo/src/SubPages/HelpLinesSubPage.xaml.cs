/*
 * Sets up a localized helplines page with a back button and no menu button, whose button opens the
 * helplines address through ExitWarning.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElraVo;
using ElraVo.Views;
using ElraVo.Localization;
using ElraVo.Utils;

namespace ElraVo.SubPages
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class HelpLinesSubPage : BaseSubPage
    {
        public HelpLinesSubPage ()
        {
            InitializeComponent ();

            Title = Lang.Menu_Helplines;
            AllowNativeBackButton = true;
            ShowToolbarBackButton = true;
            ShowToolbarMenuButton = false;
        }


        private async void OpenLinkButton_Clicked(object sender, System.EventArgs e)
        {
            // Wrapping the open call in a lambda means ExecuteWithExitWarning invokes it, not this
            // handler; async void is the form an event handler needs.
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(Lang.HelplinesUrl), false, true);
        }
    }
}
