/*
 * Sets up a subpage over the given activation progress view model with a localized title, native
 * and toolbar back navigation, no menu button and four localized strengthening bullets, and starts
 * two animations each time the page appears.
 */
using System;
using ElraVo.Localization;
using ElraVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.ActivationProgress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivationProgressFeelingBetterPage : BaseSubPage
    {

        public ActivationProgressFeelingBetterPage(ActivationProgressViewModel activationProgress)
        {
            InitializeComponent();

            BindingContext = activationProgress;
            Title = Lang.ActivationProgressPage_Title;

            AllowNativeBackButton = true;
            ShowToolbarBackButton = true;
            ShowToolbarMenuButton = false;

            // The bullets appear in the order of this list, resources 1 to 4.
            StrengtheningBullets.Elements = new System.Collections.Generic.List<string>
            {
                Lang.ActivationProgressExplanation_StrengtheningPhaseBullet1,
                Lang.ActivationProgressExplanation_StrengtheningPhaseBullet2,
                Lang.ActivationProgressExplanation_StrengtheningPhaseBullet3,
                Lang.ActivationProgressExplanation_StrengtheningPhaseBullet4
            };
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // The returned task is not awaited, so OnAppearing returns before the animations
            // begin.
            StartAnimations();
        }

        private async System.Threading.Tasks.Task StartAnimations()
        {
            // Both animations start only after WaitForTransitionIn completes, back to back with no
            // await between them.
            await WaitForTransitionIn();

            WinAnimation.SmoothStart();
            StrengtheningAnimation.SmoothStart();
        }
    }
}
