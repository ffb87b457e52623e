/*
 * Shows a confirmation sub page with a localized title, hides the toolbar menu and back buttons
 * and blocks native back navigation; its OK handler asks the parent container to dismiss it with a
 * horizontal slide.
 */
using ElraVo.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Flownauts
{
    /// <summary>
    /// Displayed to the user after he has successfully joined the "Flownauts" group.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlownautsAcceptedSubPage : BaseSubPage
    {
        #region - Constructor -

        /// <summary>
        /// Constructor.
        /// </summary>
        public FlownautsAcceptedSubPage()
        {
            InitializeComponent();

            Title = Localization.Lang.FlownautsPage_Title;
            ShowToolbarMenuButton = false;
            ShowToolbarBackButton = false;
            AllowNativeBackButton = false;
        }

        #endregion


        #region - Methods -

        private void OkButton_Clicked(object sender, System.EventArgs e)
        {
            // The null-conditional call does nothing when no parent container is set, so the page
            // then stays on screen.
            ParentContainer?.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
        }

        #endregion
    }
}
