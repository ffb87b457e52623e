/*
 * Shows one image from a URL with a back button, and tapping the image dismisses it. iOS screen
 * rotation is allowed while it is shown and turned off again as it leaves.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElraVo.Views;

namespace ElraVo.SubPages.ChatActivitySubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageActivitySubPage : BaseChatActivitySubPage
    {
        public ImageSource ImageSource
        {
            set => Image.Source = value;
        }

        public ImageActivitySubPage(string imageUrl)
        {
            InitializeComponent();

            // The string converts implicitly to an ImageSource before it reaches Image.Source.
            ImageSource = imageUrl;

            ShowToolbarBackButton = true;

            // This is read once, at construction, and is not refreshed later in this class.
            ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
        }

        async void ImageView_Clicked(object sender, EventArgs e)
        {
            await Dismiss(SubPageTransition.SlideHorizontal);
        }

        public override void OnAppeared()
        {
            base.OnAppeared();

            App.AppManager.AllowScreenRotationiOS = true;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            App.AppManager.AllowScreenRotationiOS = false;

            BackgroundView.BackgroundColor = Color.Transparent;
        }
    }
}
