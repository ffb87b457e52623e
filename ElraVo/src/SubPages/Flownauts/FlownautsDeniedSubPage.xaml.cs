/*
 * Shows a sub page with the toolbar menu, toolbar back and native back all turned off, so its two
 * button handlers are the only ways out: one opens settings and trims the page stack, the other
 * dismisses this page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElraVo.Localization;
using ElraVo.Views;

namespace ElraVo.SubPages.Flownauts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlownautsDeniedSubPage : BaseSubPage
    {
        #region Constructors

        public FlownautsDeniedSubPage()
        {
            InitializeComponent();

            Title = Lang.FlownautsPage_Title;

            ShowToolbarMenuButton = false;
            ShowToolbarBackButton = false;

            AllowNativeBackButton = false;
        }

        #endregion

        #region Private Methods

        private async void SettingsButton_Clicked(object sender, EventArgs e)
        {
            if (ParentContainer == null)
                return;

            await ParentContainer.PresentSubPage(new SettingsSubPage(), Views.SubPageTransition.SlideHorizontal);

            // Runs only after settings is presented, so the pages under it, this one included, are
            // dropped. The container is checked again because the await came first.
            ParentContainer?.RemoveAllButTopSubpage();
        }

        private void OkButton_Clicked(object sender, EventArgs e)
        {
            ParentContainer?.DismissCurrentSubPage(Views.SubPageTransition.SlideHorizontal);
        }

        #endregion
    }
}
