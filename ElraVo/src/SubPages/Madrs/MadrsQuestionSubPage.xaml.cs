/*
 * Shows one question of a multi-question questionnaire per sub page and chains a new page instance
 * for each following question. CreateFirstPage starts with an empty result model and the current
 * time, and every later page receives that same result object and start time. Choosing an answer,
 * either by tapping a checkbox button or its surrounding space, checks it, writes its index into
 * the shared result, and either presents the next question or, on the last one, submits the
 * result, shows a splash page and then a results page, and dismisses the questionnaire page types.
 * A scroll indicator fades in when the content overflows and fades out on scroll.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElraVo.Api;
using ElraVo.Localization;
using ElraVo.Utils;
using ElraVo.ViewModels;
using ElraVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CheckBox = ElraVo.Views.CheckBox;

namespace ElraVo.SubPages.Madrs
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MadrsQuestionSubPage : BaseSubPage
	{
		/// <summary>
		/// Answers are the checkboxes named CheckBox0 to CheckBox6, and the checked index is stored
		/// as the score.
		/// </summary>
		private const int ANSWER_COUNT = 7;
		private const int DONE_SPLASH_PAGE_DURATION = 2000; // Milliseconds
		private readonly int questionIndex;
		private readonly Models.MadrsResultModel result;
		private readonly SessionCellViewModel madrsCellViewModel;
		private readonly DateTimeOffset startTime;
		private int selectedAnswerIndex;
		private bool scrollIndicatorFadeOutInProgress;
		private bool isProcessingAnswer;

		public static MadrsQuestionSubPage CreateFirstPage(SessionCellViewModel madrsCellViewModel)
        {
			return new MadrsQuestionSubPage(
				new Models.MadrsResultModel(),
				madrsCellViewModel,
				0,
				DateTimeOffset.Now);
        }

		public MadrsQuestionSubPage(
			Models.MadrsResultModel result,
			SessionCellViewModel madrsCellViewModel,
			int questionIndex,
			DateTimeOffset startTime)
		{
			InitializeComponent();
			ShowToolbarBackButton = true;
			ShowToolbarStimulationButton = false;
			UseLightToolbarButtons = true;
			ToolbarColor = MadrsQuestionViewModel.Questions[questionIndex].BackgroundColor;
			ToolbarTextStyle = (Style)Application.Current.Resources["ToolbarTitleLabelLight"];
			Title = string.Format(
				Lang.MadrsQuestionPage_Title,
				questionIndex + 1,
				MadrsQuestionViewModel.Questions.Count);

			this.questionIndex = questionIndex;
			this.result = result;
			this.madrsCellViewModel = madrsCellViewModel;
			this.startTime = startTime;

			BindingContext = MadrsQuestionViewModel.Questions[questionIndex];

			// A non-null score means this question already has an answer in the shared result.
			// SelectAnswer is not awaited here, and it continues into GoToNextQuestion, which
			// returns early while ParentContainer is null.
			int? savedScore = result.Scores[questionIndex];
			if (savedScore != null)
            {
				SelectAnswer(savedScore.Value);
            }

			// Ugly but effective way to move description label up a bit
			if (!MadrsQuestionViewModel.Questions[questionIndex].Description.HasValue())
            {
				var margin = DescriptionLabel.Margin;
				// Margin is a struct value, so it is copied, changed and assigned back.
				margin.Bottom -= 30;
				DescriptionLabel.Margin = margin;
            }
		}

		public override void OnAppearing()
		{
			// Not awaited, so the delayed fade runs on its own.
			FadeInScrollIndicator();
		}

		public override bool OnBackButton(bool nativeButton)
        {
			return !isProcessingAnswer;
		}
		
		private async Task FadeInScrollIndicator()
		{
			await Task.Delay(500);

			// Shows the indicator only when the content overflows by more than 40 units. For
			// example, content of 700 in a 650 view gives 50 and shows it.
			if (ScrollView.Content.Height - ScrollView.Height > 40)
			{
				// Only show scroll indicator when user should be able to scroll
				ScrollIndicator.Opacity = 0;
				ScrollIndicator.IsVisible = true;
				await ScrollIndicator.FadeTo(1, 250);
			}
		}

		private void ScrollIndicator_Tapped(object sender, EventArgs e)
		{
			// CheckBox6 is the last answer, so tapping scrolls it into view.
			ScrollView.ScrollToAsync(CheckBox6, ScrollToPosition.Center, true);
		}

		private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
		{
			FadeOutScrollIndicator();
		}

		private async Task FadeOutScrollIndicator()
        {
			// Scrolled fires many times, so this flag stops fades from overlapping.
			if (scrollIndicatorFadeOutInProgress || !ScrollIndicator.IsVisible)
			{
				return;
			}

			scrollIndicatorFadeOutInProgress = true;
			await ScrollIndicator.FadeTo(0, 250);
			ScrollIndicator.IsVisible = false;
			scrollIndicatorFadeOutInProgress = false;
		}

		private void Checkbox_Checked(object sender, EventArgs e)
		{
			// The sender is the Button inside the custom CheckBox, and the index is read from the
			// parent's ClassId.
			var checkbox = sender as Button;
			var parent = checkbox?.Parent as CheckBox;
			if (parent == null)
            {
				return;
            }

			var index = GetTappedIndex(parent);
			SelectAnswer(index);
		}

		private void Space_Tapped(object sender, EventArgs args)
		{
			int index = GetTappedIndex(sender);
			SelectAnswer(index);
		}

		private void ClearAllCheckboxes()
		{
			for (int i = 0; i < ANSWER_COUNT; i++)
			{
				var checkbox = GetCheckbox(i);
				checkbox.IsChecked = false;
			}
		}

		private CheckBox GetCheckbox(int index)
		{
			// Falls back to CheckBox0 when no element has that name.
			return FindByName($"CheckBox{index}") as CheckBox ?? CheckBox0;
		}

		private int GetTappedIndex(object sender)
        {
			var element = sender as Element;
			if (element == null)
            {
				// A sender that isn't an Element maps to answer 0.
				return 0;
            }

			// A null ClassId gives 0, and a non-numeric one throws FormatException.
			return Convert.ToInt16(element.ClassId);
		}

		private async Task SelectAnswer(int index)
        {
			// Ignores further taps while a page transition is running. OnBackButton also refuses
			// back navigation while this flag is set.
			if (isProcessingAnswer)
            {
				return;
            }

			isProcessingAnswer = true;

			ClearAllCheckboxes();
			GetCheckbox(index).IsChecked = true;
			selectedAnswerIndex = index;

			await GoToNextQuestion();

			isProcessingAnswer = false;
		}

		private async Task GoToNextQuestion()
		{
			if (ParentContainer == null)
			{
				return;
			}

			result.Scores[questionIndex] = selectedAnswerIndex;

			bool isLastPage = questionIndex == MadrsQuestionViewModel.Questions.Count - 1;

			if (isLastPage)
			{
				// Counts whole seconds since the first page was created, truncated, so 95.7 s
				// becomes 95.
				result.SecondsSpent = (int)(DateTimeOffset.Now - startTime).TotalSeconds;
				await FinishQuestionnaire();
			}
			else
			{
				var nextSubPage = new MadrsQuestionSubPage(result, madrsCellViewModel, questionIndex + 1, startTime);
				await ParentContainer.PresentSubPage(nextSubPage, SubPageTransition.SlideHorizontal);
			}
		}

		private async Task FinishQuestionnaire()
        {
			if (ParentContainer == null)
			{
				return;
			}

			// The container is captured once, and every later step uses it.
			var parentContainer = ParentContainer;

			try
			{
				// Present done splash page
				var madrsResultsTask = App.AppManager.MainApiClient.SetMadrsResult(this.result);
				await parentContainer.PresentSubPage(new MadrsDoneSplashSubPage(), SubPageTransition.SlideHorizontal);

				// Wait until done splash page has been visible for a while as well as server response
				var splashScreenDelayTask = Task.Delay(DONE_SPLASH_PAGE_DURATION);
				// Completes after both the request and the at least 2000 ms delay. A failed
				// request rethrows here and is handled by the catch.
				await Task.WhenAll(madrsResultsTask, splashScreenDelayTask);

				// Present results page
				bool? shouldAskForPromoterScore = madrsCellViewModel.ProgramItem.Meta?.ShouldAskForPromoterScore;
				// A null Meta gives null rather than throwing.
				var resultSubPage = new MadrsResultSubPage(madrsResultsTask.Result, shouldAskForPromoterScore);
				await parentContainer.PresentSubPage(resultSubPage, SubPageTransition.Fade);

				// Activity complete. Mark it with a checkmark and marks it as complete. This will make
				// it possible to submit PS survey upon return to session overview (if supported)
				madrsCellViewModel.ClosedCommand.Execute(null);
			}
			catch (ApiClientException e)
			{
				// Server request failed. Present an error alert and pop back to intro page
				await Alert.ShowFromException(e);
				// Dismisses the splash page that was already presented.
				await parentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
			}
			finally
            {
				// Remove all madrs related pages from the subpage stack
				await parentContainer.DismissPageTypes(
					new[]
					{
						typeof(MadrsQuestionSubPage),
						typeof(MadrsIntroSubPage),
						typeof(MadrsDoneSplashSubPage)
					},
					SubPageTransition.SlideHorizontal);
			}
		}
	}
}
