/*
 * Shows the user's treatment program as a list of cards. Placeholder cards come first, then the
 * cached program, then whatever a fresh load delivers through the cacher's ResponseLoaded event.
 * SetupProgramOverview rebuilds the list from a response: stimulation items, up-next cards and
 * two-per-row course cells. It also sends alert items to the popups manager and wires click and
 * close handlers onto every card. Starting or stopping headset stimulation rebuilds the list from
 * the cache. OnRemoved detaches the three event handlers and disposes the bound view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ElraVo.Api;
using ElraVo.Api.V2;
using ElraVo.Headset;
using ElraVo.Localization;
using ElraVo.Models;
using ElraVo.Pages;
using ElraVo.Utils;
using ElraVo.ViewModels;
using ElraVo.Views;
using ElraVo.Views.Cells.ProgramOverview;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProgramOverviewSubPage : BaseSubPage
	{
		/// <summary>
		/// Cleared while a click handler awaits navigation, so further clicks and closes are
		/// ignored until the handler finishes.
		/// </summary>
		private bool isListEnabled = true;
		/// <summary>
		/// Rows of up to two course cells, rebuilt by InitCoursesRowViewModels whenever the program
		/// has courses.
		/// </summary>
		private List<CoursesRowViewModel> courseRows = new List<CoursesRowViewModel>();
		/// <summary>
		/// Becomes the bound items source. Each rebuild replaces it with a new instance instead of
		/// clearing it, so cards removed by UpNextElement_Closed disappear from the list currently
		/// shown.
		/// </summary>
		private FasterObservableCollection<BaseProgramOverviewViewModel> programOverviewSessions= new FasterObservableCollection<BaseProgramOverviewViewModel>();

		public ProgramOverviewSubPage()
		{
			InitializeComponent();

			Title = Lang.MainMenuItem_Your_treatment;

			// The selector chooses the cell template for each item. It is set before any items
			// source, so the placeholders are templated too.
			BindableLayout.SetItemTemplateSelector(ProgramCollectionView, new ProgramOverviewTemplateSelector());
			
			// These cards stay visible until a program response arrives. If nothing is cached,
			// they remain until a load raises ResponseLoaded.
			InitPlaceholders();

			// Both events only trigger a rebuild from cache, because the up-next section depends
			// on Headset.IsStimulating.
			App.AppManager.Headset.StimulationStarted += Headset_OnStimulationStarted;
			App.AppManager.Headset.StimulationStopped += Headset_OnStimulationStopped;
		}

		public async override void OnAppearing()
		{
			App.AppManager.UserManager.UserTreatmentProgramCacher.ResponseLoaded += UserTreatmentProgramCacher_ResponseLoaded;
			// A null result means no cached program, and the placeholders stay.
			var cachedProgram = await App.AppManager.UserManager.UserTreatmentProgramCacher.LoadCachedResponse();

			if (cachedProgram != null)
			{
				// On old Android versions the rebuild waits until the page's transition-in has
				// completed.
				if (PlatformUtils.IsOldAndroid())
				{
					await WaitForTransitionIn();
				}
				SetupProgramOverview(cachedProgram);
			}
		}

		private void InitPlaceholders()
		{
			var placeholderModels = new BaseProgramOverviewViewModel[]
			{
				new ProgramOverviewHeaderViewModel(Lang.UpNext),
				new SessionCellPlaceholderViewModel(),
				new ProgramOverviewHeaderViewModel(Lang.Courses),
				new CoursesRowPlaceholderViewModel(),
				new CoursesRowPlaceholderViewModel(),
				new CoursesRowPlaceholderViewModel(),
			};
			BindableLayout.SetItemsSource(ProgramCollectionView, placeholderModels);
		}

		public override async void OnAppeared()
		{
			base.OnAppeared();

			// The returned value is ignored; the loaded program reaches the page through
			// UserTreatmentProgramCacher_ResponseLoaded. The stimulation-enabled check runs only
			// after this load completes.
			await App.AppManager.UserManager.UserTreatmentProgramCacher.LoadResponse();

			await App.AppManager.PopupsManager.CheckForStimulationEnabled();
		}

		private void UserTreatmentProgramCacher_ResponseLoaded(UserTreatmentProgramResponseModel loadedProgram, bool? isUpdated)
		{
			// Only an explicit false skips the rebuild; true and null both rebuild.
			if (isUpdated != false)
			{
				SetupProgramOverview(loadedProgram);
			}

			// The clinic invitation check runs even when the program is unchanged, but not while
			// the headset is stimulating.
			if(loadedProgram.HasClinicInvitation && !App.AppManager.Headset.IsStimulating)
			{
				App.AppManager.PopupsManager.CheckForClinicInvitations();
			}
		}

		private void SetupProgramOverview(UserTreatmentProgramResponseModel program)
		{
			// Disposes whatever is currently bound, which may be the placeholder array or the
			// previous collection, before it is replaced.
			DisposeViewmodels();
			programOverviewSessions = new FasterObservableCollection<BaseProgramOverviewViewModel>();

			SetupStimulationItems(program);
			SetupUpNextItems(program);
			SetupCourses(program);
			SetupAlertItems(program);

			// Handlers go on every item, including headers and course rows; course cells inside
			// rows get Course_Clicked separately.
			if (programOverviewSessions.Count > 0)
			{
				foreach (var programElement in programOverviewSessions)
				{
					programElement.Clicked += UpNextElement_Clicked;
					programElement.Closed += UpNextElement_Closed;
				}
			}

			// A mandatory item grays out every card, including the mandatory card itself. Headers
			// are the exception, because their IsGrayedOut always reads false.
			if (program.MandatoryItem != null)
			{
				DisableProgramOverviewElements(programOverviewSessions);
			}

			if (program.AskToRateApp && !App.AppManager.Headset.IsStimulating)
			{
				App.AppManager.AppRatingManager.AttemptAskToRate();
			}

			// Binding happens last, so the layout is built from the finished list.
			BindableLayout.SetItemsSource(ProgramCollectionView, programOverviewSessions);
		}

		private void SetupStimulationItems(UserTreatmentProgramResponseModel program)
		{
			// With no stimulation items, no header is added for this section.
			if (program.StimulationItems == null || !program.StimulationItems.Any())
			{
				return;
			}
			programOverviewSessions.Add(new ProgramOverviewHeaderViewModel(Lang.Stimulation));

			programOverviewSessions.AddRange(program.StimulationItems.Select(ProgramOverviewViewModelFactory.CreateViewModel));
		}

		private void SetupUpNextItems(UserTreatmentProgramResponseModel program)
		{
			var hasMandatoryItem = program.MandatoryItem != null;
			var hasRecommendedItem = program.RecommendedItems != null && program.RecommendedItems.Any();
			var shallShowStimulationProgress = !App.AppManager.Headset.IsStimulating || Config.ShowStimulationProgressInProgramOverview;
			// Permission is granted only by this exact string.
			var hasWebBrowsingPermission = program.WebBrowsingPermission == "allow-in-app-browsing";
			// Built unconditionally; its IsToday decides whether the card goes near the top or to
			// the end of the section.
			var stimulationSessionViewModel = new StimulationSessionCellViewModel(program.LocalEarliestStimulation);
			var stimulationSessionStartsToday= stimulationSessionViewModel.IsToday;

			// shallShowStimulationProgress is true whenever the headset is not stimulating, so the
			// header is usually added.
			if (hasMandatoryItem || hasRecommendedItem || shallShowStimulationProgress || hasWebBrowsingPermission)
			{
				programOverviewSessions.Add(new ProgramOverviewHeaderViewModel(Lang.UpNext));
			}

			// Resulting order: mandatory item, intro item, today's stimulation, other recommended
			// items, web browsing, then a stimulation not scheduled for today.
			if (hasMandatoryItem)
			{
				var mandatoryItemViewModel = new SessionCellViewModel(program.MandatoryItem);
				mandatoryItemViewModel.ProgramItem.AlwaysEnabled = true;
				programOverviewSessions.Add(mandatoryItemViewModel);
			}

			if (hasRecommendedItem)
			{
				// Only the first intro item is shown; any others are excluded below as well.
				var introductoryItem = Array.Find(program.RecommendedItems.ToArray(), recommendedItem => recommendedItem.Type == "intro-to-stimulation");
				if (introductoryItem != null)
				{
					programOverviewSessions.Add(new SessionCellViewModel(introductoryItem));
				}
			}

			if (shallShowStimulationProgress && stimulationSessionStartsToday)
			{
				programOverviewSessions.Add(stimulationSessionViewModel);
			}

			if (hasRecommendedItem)
			{
				var recommendedItems = Array.FindAll(program.RecommendedItems.ToArray(), item => item.Type != "intro-to-stimulation");

				programOverviewSessions.AddRange(recommendedItems.Select(item => new SessionCellViewModel(item)));
			}

			if (hasWebBrowsingPermission)
			{
				programOverviewSessions.Add(new ProgramOverviewWebBrowsingViewModel());
			}

			if(shallShowStimulationProgress && !stimulationSessionStartsToday)
			{
				programOverviewSessions.Add(stimulationSessionViewModel);
			}
		}

		private void SetupCourses(UserTreatmentProgramResponseModel program)
		{
			// When there are no courses, no header is added and courseRows keeps its earlier rows.
			if (program.Courses != null && program.Courses.Count > 0)
			{
				var coursesHeader = new ProgramOverviewHeaderViewModel(Lang.Courses);
				programOverviewSessions.Add(coursesHeader);

				courseRows = InitCoursesRowViewModels(program.Courses);
				programOverviewSessions.AddRange(courseRows);
			}
		}

		private void SetupAlertItems(UserTreatmentProgramResponseModel program)
		{
			App.AppManager.PopupsManager.CheckForAlertItems(program?.AlertItems);
		}

		/// <summary>
		/// Only sets the flag on each element; the header type ignores it on read.
		/// </summary>
		private static void DisableProgramOverviewElements(IEnumerable<BaseProgramOverviewViewModel> programOverviewViewModels)
		{
			programOverviewViewModels.ForEach(programElement =>
			{
				programElement.IsGrayedOut = true;
			});
		}

		/// <summary>
		/// Pairs courses two per row and also stores the result in courseRows. For example, 5
		/// courses give a capacity of ceil(5/2f) = 3 and the rows (0,1), (2,3) and (4,null). A null
		/// list yields an empty list.
		/// </summary>
		private List<CoursesRowViewModel> InitCoursesRowViewModels(IList<CourseModel> courseModels)
		{
			if (courseModels != null)
			{
				courseRows = new List<CoursesRowViewModel>((int) Math.Ceiling(courseModels.Count / 2f));
				for (int i = 0; i < courseModels.Count; i++)
				{
					var course1 = new CourseCellViewModel(courseModels[i]);
					course1.Clicked += Course_Clicked;

					CourseCellViewModel course2 = null;
					// This increment consumes the second course of the pair; the loop's own i++
					// then moves to the next pair.
					if (++i < courseModels.Count)
					{
						course2 = new CourseCellViewModel(courseModels[i]);
						course2.Clicked += Course_Clicked;
					}

					var coursesRow = new CoursesRowViewModel(course1, course2);

					courseRows.Add(coursesRow);
				}
				return courseRows;
			}
			return new List<CoursesRowViewModel>();
		}

		/// <summary>
		/// Cards that are grayed out, or that match no case (headers, course rows), start no
		/// navigation.
		/// </summary>
		private async void UpNextElement_Clicked(object sender, EventArgs e)
		{
			if (isListEnabled)
			{
				if (sender is BaseProgramOverviewViewModel viewModel && !viewModel.IsGrayedOut)
				{
					isListEnabled = false;
					switch (viewModel)
					{
						case SessionCellViewModel session:
							await OnChatSessionClicked(session);
							break;
						case StimulationSessionCellViewModel stimulationSession:
							await OnStimulationSessionClicked(stimulationSession);
							break;
						case ProgramOverviewWebBrowsingViewModel _:
							if (ParentContainer != null)
							{
								await ParentContainer.PresentSubPage(new WebViewSubPage(), SubPageTransition.SlideHorizontal);
							}
							break;
						case ActivationProgressViewModel activationProgress:
							await OnActivationProgressClicked(activationProgress);
							break;
					}
					// Re-enabled only after the awaited navigation returns.
					isListEnabled = true;
				}
			}
		}

		/// <summary>
		/// A dismissible card is removed locally first, then tracked, then dismissed through the
		/// API. A failing API call is shown as an alert after the card is already gone.
		/// </summary>
		private async void UpNextElement_Closed(object sender, EventArgs e)
		{
			try
			{
				if (isListEnabled)
				{
					if (sender is BaseProgramOverviewViewModel viewModel && !viewModel.IsGrayedOut)
					{
						if (viewModel.ProgramItem?.IsDismissible ?? false)
						{
							programOverviewSessions.Remove(viewModel);
							App.AppManager.TrackingManager.TrackUpNextCardRemoved(viewModel.ProgramItem.Type);
							await App.AppManager.MainApiClient.DismissOverviewItem(viewModel.ProgramItem.Type);
						}
						// Closing the invitation card is tracked as a declined invitation.
						if (viewModel.ProgramItem?.Type == "invite-flownauts")
						{
							App.AppManager.TrackingManager.TrackFlownautsInvitationResponse(false);
						}
						// This card is removed locally without an API call.
						if (viewModel.ProgramItem?.Type == "madrs-questionnaire")
						{
							programOverviewSessions.Remove(viewModel);
						}
						// Not awaited; a changed response arrives later through ResponseLoaded and
						// rebuilds the list.
						App.AppManager.UserManager.UserTreatmentProgramCacher.LoadResponse();
					}
				}
			}
			catch (ApiClientException exception)
			{
				await Alert.ShowFromException(exception);
			}
		}

		/// <summary>
		/// Dispatches on ProgramItem.Type. Payment-failed and questionnaire items need Meta;
		/// without it they fall through to the generic session path. The privacy policy opens
		/// through the page controller instead of the parent container.
		/// </summary>
		private async Task OnChatSessionClicked(SessionCellViewModel session)
		{
			if (ParentContainer == null)
			{
				return;
			}

			if (session.ProgramItem.Type == "invite-flownauts")
			{
				await ParentContainer?.PresentSubPage(new Flownauts.FlownautsIntroSubPage(), SubPageTransition.SlideHorizontal);
			}
			else if (session.ProgramItem.Type == "subscription-payment-failed" && session.ProgramItem.Meta != null)
			{
				await ParentContainer?.PresentSubPage(new PaymentFailedSubPage(session.ProgramItem.Meta.OrderUrl, session.ProgramItem.Meta.CancellationUrl), SubPageTransition.SlideHorizontal);
			}
			else if (session.ProgramItem.Type == "adherence-alert")
			{
				await ParentContainer?.PresentSubPage(new AdherenceAlertSubPage(), SubPageTransition.SlideHorizontal);
			}
			else if (session.ProgramItem.Type == "privacy-policy")
			{
				await App.PageController.ShowPageWithBackButton(new Pages.PrivacyAgreementPage());
			}
			else if(session.ProgramItem.Type == "madrs-questionnaire" && session.ProgramItem.Meta != null)
			{
				await ParentContainer?.PresentSubPage(new Madrs.MadrsIntroSubPage(session), SubPageTransition.SlideHorizontal);
			}
			else if(session.ProgramItem.Type == "intro-to-stimulation")
			{
				await ParentContainer?.PresentSubPage(new StimulationIntro.StimulationIntroSubPage1(), SubPageTransition.SlideHorizontal);
			}
			else
			{
				// The loading indicator stays up while the sub-page is created and presented, and
				// closes when the using block ends.
				using (UserDialogs.Instance.Loading(string.Empty, null, null, true, MaskType.None))
				{
					var subPage = await SessionFactory.CreateSubPage(session.ProgramItem.Id, session.ProgramItem.SessionType);
					// ParentContainer is checked again because it may have changed during the
					// await.
					if (subPage != null && ParentContainer != null)
					{
						await ParentContainer.PresentSubPage(subPage, SubPageTransition.SlideHorizontal);
					}
				}
			}
		}

		private async Task OnStimulationSessionClicked(StimulationSessionCellViewModel stimulationSession)
		{
			if (ParentContainer == null)
			{
				return;
			}

			// Taps are ignored while stimulation is running.
			if(App.AppManager.Headset.IsStimulating)
			{
				return;
			}

			if(stimulationSession.IsToday)
			{
				App.AppManager.NotifyStimulationButtonClicked();
			}
			else
			{
				// The reference is captured so this page can be removed from the container once
				// the schedule page is presented.
				var currentSubpage = this;
				await ParentContainer?.PresentSubPage(new StimulationScheduleSubPage(), SubPageTransition.SlideHorizontal);
				ParentContainer?.RemoveSubPage(currentSubpage);
			}
		}

		private async Task OnActivationProgressClicked(ActivationProgressViewModel activationProgress)
		{
			if(ParentContainer == null)
			{
				return;
			}

			// Once the goal is reached, the choice is: feeling better first, then pending
			// questions, otherwise not feeling better. Before the goal, the explanation page is
			// shown.
			if(activationProgress.IsGoalReached)
			{
				if(activationProgress.IsFeelingBetter)
				{
					await ParentContainer?.PresentSubPage(new SubPages.ActivationProgress.ActivationProgressFeelingBetterPage(activationProgress), SubPageTransition.SlideHorizontal);
				}
				else if(activationProgress.ShallAnswerQuestions)
				{
					await ParentContainer?.PresentSubPage(new SubPages.ActivationProgress.ActivationProgressQuestionsPage(activationProgress), SubPageTransition.SlideHorizontal);
				}
				else if(!activationProgress.IsFeelingBetter)
				{
					await ParentContainer?.PresentSubPage(new SubPages.ActivationProgress.ActivationProgressNotFeelingBetterPage(activationProgress), SubPageTransition.SlideHorizontal);
				}
			}
			else
			{
				await ParentContainer?.PresentSubPage(new SubPages.ActivationProgress.ActivationProgressExplanationPage(activationProgress), SubPageTransition.SlideHorizontal);
			}
		}

		private void Course_Clicked(object sender, EventArgs e)
		{
			if (sender is CourseCellViewModel courseViewModel)
			{
				OpenCourseContentSubPage(courseViewModel);
			}
		}

		private async void OpenCourseContentSubPage(CourseCellViewModel courseViewModel)
		{
			if (ParentContainer == null)
			{
				return;
			}

			// The content page is disabled whenever the tapped cell is grayed out.
			var courseContentViewModel = new CourseContentViewModel(courseViewModel.Course);
			courseContentViewModel.IsDisabled = courseViewModel.IsGrayedOut;
			await ParentContainer.PresentSubPage(new CourseContentSubPage
			{
				BindingContext = courseContentViewModel
			}, SubPageTransition.SlideHorizontal);
		}

		public override void OnRemoved()
		{
			base.OnRemoved();

			// Detaches every handler this page attached, so a removed page no longer rebuilds on
			// events.
			App.AppManager.UserManager.UserTreatmentProgramCacher.ResponseLoaded -= UserTreatmentProgramCacher_ResponseLoaded;
			App.AppManager.Headset.StimulationStarted -= Headset_OnStimulationStarted;
			App.AppManager.Headset.StimulationStopped -= Headset_OnStimulationStopped;
			DisposeViewmodels();
		}

		private void DisposeViewmodels()
		{
			// Only items that implement IDisposable are disposed; headers and others are skipped.
			foreach (var item in BindableLayout.GetItemsSource(ProgramCollectionView))
			{
				(item as IDisposable)?.Dispose();
			}
		}

		private void Headset_OnStimulationStopped()
		{
			RefreshProgramOverview();
		}

		private void Headset_OnStimulationStarted()
		{
			RefreshProgramOverview();
		}

		/// <summary>
		/// Rebuilds from the cache only, without a network request.
		/// </summary>
		private async void RefreshProgramOverview()
		{
			var cachedProgram = await App.AppManager.UserManager.UserTreatmentProgramCacher.LoadCachedResponse();
			if (cachedProgram != null)
			{
				SetupProgramOverview(cachedProgram);
			}
		}
	}
	/// <summary>
	/// Section header card. IsGrayedOut always reads false, so headers never look disabled; the
	/// setter still forwards the value to the base class.
	/// </summary>
	internal class ProgramOverviewHeaderViewModel : BaseProgramOverviewViewModel
	{
		public string Label { get; set; }

		public override bool IsGrayedOut
		{
			get => false;
			set => base.IsGrayedOut = value;
		}

		public ProgramOverviewHeaderViewModel(string label)
		{
			Label = label;
		}
	}
}
