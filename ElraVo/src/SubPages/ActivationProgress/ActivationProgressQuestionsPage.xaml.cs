/*
 * Shows a five-choice question on how the user feels, sends the chosen answer to the API, then
 * moves on to one of two follow-up pages. Each button handler starts SendResponse with a fixed
 * value without awaiting it. SendResponse posts the answer and waits for both the call and a short
 * delay. It then presents the next page and removes itself, while an API error instead shows an
 * alert and dismisses this page.
 */
using System;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Xamarin.Essentials;
using ElraVo.Api;
using ElraVo.ViewModels;
using Xamarin.Forms;
using ElraVo.Localization;
using ElraVo.Models;
using ElraVo.Views;

namespace ElraVo.SubPages.ActivationProgress
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActivationProgressQuestionsPage : BaseSubPage
    {
		/// <summary>
		/// The same instance is handed on to whichever follow-up page is shown.
		/// </summary>
		private ActivationProgressViewModel viewModel;

		public ActivationProgressQuestionsPage(ActivationProgressViewModel activationProgress)
		{
			InitializeComponent();

			viewModel = activationProgress;

			BindingContext = activationProgress;

			Title = Lang.ActivationProgressPage_Title;

			AllowNativeBackButton = true;
			ShowToolbarBackButton = true;

			ShowToolbarMenuButton = false;
		}

		private void QuestionButton1_Tapped(object sender, EventArgs e)
		{
			// The task is discarded, so the handler returns at once and API errors are handled
			// only inside SendResponse.
			_ = SendResponse("much-better");
		}

		private void QuestionButton2_Tapped(object sender, EventArgs e)
		{
			_ = SendResponse("little-better");
		}

		private void QuestionButton3_Tapped(object sender, EventArgs e)
		{
			_ = SendResponse("same");
		}

		private void QuestionButton4_Tapped(object sender, EventArgs e)
		{
			_ = SendResponse("worse");
		}

		private void QuestionButton5_Tapped(object sender, EventArgs e)
		{
			_ = SendResponse("much-worse");
		}

		private async Task SendResponse(string responseValue)
		{
			try
			{
				var response = new ActivationFeelingModel(responseValue);
				var apiCall = App.AppManager.MainApiClient.SetUserFeature(response);

				// Completes only when both finish, so this takes at least 250 ms even if the call
				// returns sooner.
				await Task.WhenAll(apiCall, Task.Delay(250));

				if (ParentContainer != null)
				{
					// Only these two of the five values lead to the feeling-better page; the other
					// three go to the not-feeling-better page.
					if (responseValue == "much-better" || responseValue == "little-better")
					{
						await ParentContainer.PresentSubPage(new ActivationProgressFeelingBetterPage(viewModel), SubPageTransition.SlideHorizontal);
					}
					else
					{
						await ParentContainer.PresentSubPage(new ActivationProgressNotFeelingBetterPage(viewModel), SubPageTransition.SlideHorizontal);
					}

					ParentContainer?.RemoveSubPage(this);
				}
			}
			catch (ApiClientException ex)
			{
				await Alert.ShowFromException(ex);

				if (ParentContainer != null)
				{
					// On failure the user does not advance; this page is dismissed instead.
					await ParentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
				}
			}
		}
	}
}
