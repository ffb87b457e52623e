/*
 * Shows a sub-page explaining activation progress: it binds the given view model, fills two bullet
 * lists with four localized strings each, and starts two animations once the page has finished
 * transitioning in.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElraVo.ViewModels;
using Xamarin.CommunityToolkit.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ElraVo.Localization.Lang;

namespace ElraVo.SubPages.ActivationProgress
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class ActivationProgressExplanationPage : BaseSubPage
    {
		public ActivationProgressExplanationPage( ActivationProgressViewModel activationProgress )
		{
			InitializeComponent();

			// XAML bindings on this page resolve against the view model passed in by the caller.
			BindingContext = activationProgress;

			Title = ActivationProgressPage_Title;

			AllowNativeBackButton = true;
			ShowToolbarBackButton = true;
			ShowToolbarMenuButton = false;

			ActivationBullets.Elements = new List<string>() { ActivationProgressExplanation_ActivationPhaseBullet1, ActivationProgressExplanation_ActivationPhaseBullet2, ActivationProgressExplanation_ActivationPhaseBullet3, ActivationProgressExplanation_ActivationPhaseBullet4 };
			StrengtheningBullets.Elements = new List<string>() { ActivationProgressExplanation_StrengtheningPhaseBullet1, ActivationProgressExplanation_StrengtheningPhaseBullet2, ActivationProgressExplanation_StrengtheningPhaseBullet3, ActivationProgressExplanation_StrengtheningPhaseBullet4 };
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			// StartAnimations is not awaited, so OnAppearing returns while the animations still
			// wait for the transition.
			StartAnimations();
		}

		private async Task StartAnimations()
		{
			// Both animations start only after the page's transition in has completed.
			await WaitForTransitionIn();

			ActivationAnimation.SmoothStart();
			StrengtheningAnimation.SmoothStart();
		}
	}
}
