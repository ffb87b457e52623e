/*
 * Sets up a sub-page bound to an activation-progress view model, with a localized title, back
 * navigation and no menu button; it fills a four-item bullet list and starts two animations each
 * time the page appears.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElraVo.Localization;
using ElraVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.ActivationProgress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivationProgressNotFeelingBetterPage : BaseSubPage
    {
        public ActivationProgressNotFeelingBetterPage(ActivationProgressViewModel activationProgress)
        {
            InitializeComponent();

            BindingContext = activationProgress;

            Title = Lang.ActivationProgressPage_Title;

            AllowNativeBackButton = true;
            ShowToolbarBackButton = true;
            ShowToolbarMenuButton = false;

            StrengtheningBullets.Elements = new List<string>
            {
                Lang.ActivationProgressExplanation_StrengtheningPhaseBullet1,
                Lang.ActivationProgressExplanation_StrengtheningPhaseBullet2,
                Lang.ActivationProgressExplanation_StrengtheningPhaseBullet3,
                Lang.ActivationProgressExplanation_StrengtheningPhaseBullet4,
            };
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // The returned task is not awaited, so OnAppearing returns at once and the animations
            // start later.
            StartAnimations();
        }

        private async Task StartAnimations()
        {
            // Neither animation starts until WaitForTransitionIn completes; then both are started
            // one after the other.
            await WaitForTransitionIn();

            FailAnimation.SmoothStart();
            StrengtheningAnimation.SmoothStart();
        }
    }
}
