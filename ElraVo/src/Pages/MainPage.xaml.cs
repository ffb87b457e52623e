/*
 * Hosts the app's main screen: a sub-page container with a toolbar, a floating stimulation button
 * and a main menu layered over it, and turns app-wide events into sub-page navigation.
 * Construction stores the page in a static Instance, attaches handlers to the toolbar, the popups
 * manager, the notification manager, the user manager and the app manager's stimulation button
 * events, and then presents ProgramOverviewSubPage as the starting sub-page. A stimulation button
 * click reads cached treatment-program and next-stimulation responses and then pauses, refuses,
 * resumes or starts a session. Each state change of that session decides which stimulation
 * sub-pages are shown or dismissed. Headset errors are handled only between OnAppearing and
 * OnDisappearing, and logout detaches the app-manager subscriptions made during construction.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ElraVo.Api.V2;
using ElraVo.Headset;
using ElraVo.Localization;
using ElraVo.Managers;
using ElraVo.Models;
using ElraVo.SubPages;
using ElraVo.SubPages.ClinicConnection;
using ElraVo.SubPages.FirstStimulationCheckIn;
using ElraVo.SubPages.Headset;
using ElraVo.SubPages.Licensing;
using ElraVo.SubPages.Stimulation;
using ElraVo.Utils;
using ElraVo.ViewModels;
using ElraVo.Views;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using static System.Environment;
using Device = Xamarin.Forms.Device;
using Page = Xamarin.Forms.Page;
using Task = System.Threading.Tasks.Task;

namespace ElraVo.Pages
{
    public partial class MainPage : BasePage
    {
		/// <summary>
		/// Assigned by the constructor, so it points at the most recently constructed MainPage; the
		/// public PiP and resume methods below can be reached through it.
		/// </summary>
		public static MainPage Instance { get; private set; }
		
        /// <summary>
        /// Read once when the page is created, so OnAppearing and OnDisappearing subscribe to and
        /// unsubscribe from the same headset object even if App.AppManager.Headset later returns
        /// another one.
        /// </summary>
        private readonly BaseHeadset headset = App.AppManager.Headset;
        private MainMenu mainMenu;
        
        /// <summary>
        /// Re-read from App.AppManager on every access, so after InitNewStimulationSession it
        /// already refers to the new session; it may be null, and every use below checks for that.
        /// </summary>
        private static StimulationSessionController CurrentStimulationSession => App.AppManager.CurrentStimulationSession;
        
        public MainPage()
        {
            // Set before InitializeComponent, so Instance is already this page while the
            // XAML-defined children are created.
            Instance = this;
            InitializeComponent();
            
            HideNavigationBar();
            // Must run after InitializeComponent, because it uses SubPageContainer, Toolbar,
            // StimulationButton and RootLayout, which that call creates.
            InitializeMainPageState();
            
            if (Device.RuntimePlatform == Device.iOS)
            {
                // The safe-area listener is attached only on iOS, because the handler reads the
                // inset through the iOS platform configuration.
                PropertyChanged += BasePage_PropertyChanged;
            }
        }
        
        private void InitializeMainPageState()
        {
            SetupMainMenu();
            SetupToolbar();
            SubPageContainer.CurrentSubPageWillChange += SubPageContainer_OnCurrentSubPageWillChange;
            // Each of these app-manager subscriptions is removed again in UserManager_UserLogOut,
            // which keeps the two lists in step.
            App.AppManager.PopupsManager.NewPopup += PopupsManager_NewPopup;
            App.AppManager.StimulationButtonClicked += OnStimulationButtonClicked;
            App.AppManager.InClinicStimulationButtonClicked += OnInClinicStimulationButtonClicked;
            App.AppManager.NotificationManager.PaymentFailedNotificationTapped += NotificationManager_PaymentFailedNotificationTapped;
	        App.AppManager.NotificationManager.AdherenceAlertNotificationTapped += NotificationManager_AdherenceAlertNotificationTapped;
	        App.AppManager.UserManager.UserLogOut += UserManager_UserLogOut;
	        // The first sub-page is presented only after the CurrentSubPageWillChange handler has
	        // been attached.
	        SetupSubPage();
        }

        private void SubPageContainer_OnCurrentSubPageWillChange(BaseSubPage subPage, uint transitionDuration)
        {
	        // The toolbar receives the transition duration along with the sub-page, while the
	        // stimulation button receives the sub-page only.
	        Toolbar.UpdateCurrentSubPage(subPage, transitionDuration);
	        StimulationButton.UpdateCurrentSubPage(subPage);
        }
        
        private void BasePage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SafeAreaInsets")
            {
                // Copies the bottom safe-area inset into the container each time the insets
                // change, for example after a rotation.
                this.SubPageContainer.SafeAreaBottomInsetiOS = this.On<iOS>().SafeAreaInsets().Bottom;
            }
        }
        
        protected override async void OnAppearing()
		{
			base.OnAppearing();
			// The error handler is attached before the first await, so headset errors are handled
			// while the loads below are still running.
			headset.OnError += Headset_OnError;

			// The next-stimulation response is awaited before clinic invitations are checked,
			// while the clinician connections load is started without being awaited.
			await App.AppManager.UserManager.NextStimulationCacher.LoadResponse();
			App.AppManager.PopupsManager.CheckForClinicInvitations();
			App.AppManager.UserManager.ClinicianClinicConnectionsResponseCacher.LoadResponse();
		}
		
		protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaching here pairs with OnAppearing, so error alerts are shown only while this
            // page is on screen.
            headset.OnError -= Headset_OnError;
        }

        private void SetupMainMenu()
        {
	        mainMenu = new MainMenu(SubPageContainer);
        }
		
        private void SetupToolbar()
        {
	        Toolbar.MenuButtonClicked += Toolbar_MenuButtonClicked;
	        StimulationButton.Clicked += OnStimulationButtonClicked;
	        Toolbar.BackButtonClicked += Toolbar_BackButtonClicked;
	        // Raising the toolbar and then the stimulation button keeps both above the sub-page
	        // container, with the button on top.
	        RootLayout.RaiseChild(Toolbar);
			RootLayout.RaiseChild(StimulationButton);
        }

        private void SetupSubPage()
        {
	        SubPageContainer.PresentSubPage(new ProgramOverviewSubPage(), SubPageTransition.None);
        }

        private async void Toolbar_MenuButtonClicked(object sender, EventArgs e)
        {
	        // Toggles the menu on each toolbar menu tap, awaiting the animation before the handler
	        // returns.
	        if (mainMenu.IsVisible)
	        {
		        await mainMenu.Hide(true);
	        }
	        else
	        {
		        await mainMenu.Show();
	        }
        }

        private async void Toolbar_BackButtonClicked(object sender, EventArgs e)
        {
	        await SubPageContainer.OnBackButton(false);
        }

        protected override bool OnBackButtonPressed()
        {
	        // The native back button is forwarded only when a current sub-page exists and allows
	        // it; otherwise the press is swallowed.
	        if (SubPageContainer.CurrentSubPage != null && SubPageContainer.CurrentSubPage.AllowNativeBackButton)
	        {
		        SubPageContainer.OnBackButton(true);
	        }

	        // Returning true in every case marks the press as handled, so the platform never pops
	        // MainPage itself.
	        return true;
        }

        #region Stimulation

        /// <summary>
        /// Also handles the app manager's StimulationButtonClicked event. The branches are tried in
        /// order: pause a running session, refuse while the treatment program has a mandatory item,
        /// refuse while the schedule forbids stimulation, resume a paused session, and otherwise
        /// start a new one. For example, with no cached next-stimulation response
        /// isStimulationAllowed becomes false and its branch shows nothing, so the tap has no
        /// visible effect unless a session is stimulating or a mandatory item exists.
        /// </summary>
        private async void OnStimulationButtonClicked(object sender, EventArgs e)
        {
            if (mainMenu.IsVisible)
            {
                // Hide is not awaited, so the cached responses are read while the menu closes.
                mainMenu.Hide(false);
            }
            var userTreatmentProgramResponse = await App.AppManager.UserManager.UserTreatmentProgramCacher.LoadCachedResponse();
            var hasMandatoryItem = userTreatmentProgramResponse?.MandatoryItem != null;
            var nextStimulationResponse = await App.AppManager.UserManager.NextStimulationCacher.LoadCachedResponse();
            // A missing response counts as not allowed rather than allowed.
            var isStimulationAllowed = nextStimulationResponse?.IsStimulationAllowed ?? false;
            if (CurrentStimulationSession != null && CurrentStimulationSession.IsStimulating)
            {
                // Stop the stimulation
                await CurrentStimulationSession.PauseStimulation();
            } 
            else if (hasMandatoryItem)
            {
	            UserDialogs.Instance.Alert(Lang.MainPage_CantStimulateMandatorySession_Message, Lang.MainPage_CantStimulateMandatorySession_Title, Lang.Alert_ok);
            }
            else if (!isStimulationAllowed)
            {
                if (nextStimulationResponse != null)
                {
                    // The day name of the local earliest stimulation time is inserted into the
                    // localized message through string.Format.
                    var nameOfTheDay = nextStimulationResponse.LocalEarliestStimulation.GetNameOfTheDay();
                    UserDialogs.Instance.Alert(string.Format(Lang.Toolbar_CantStimulateScheduledStimulation_Message, nameOfTheDay), Lang.Toolbar_CantStimulateScheduledStimulation_Title, Lang.Alert_ok);
                }
            }
            else if (CurrentStimulationSession != null && CurrentStimulationSession.State == StimulationSessionState.Paused)
            {
                // Resume stimulation
                await CurrentStimulationSession.Start();
            }
            else
            {
                // Start stimulation
                InitStimulationSession();

                // The information sub-page is used while the terms of use are unapproved and gets
                // no StimulationSession; otherwise IsShortWizard picks the simple or the
                // chat-activity preparation page, and a null response falls through to the
                // chat-activity page.
                BaseSubPage subPage;
                if (!App.AppManager.UserManager.HasApprovedAgreement(AgreementType.TermsOfUse))
                {
                    subPage = new HeadsetInformationBeforeStimulationSubPage();
                } 
                else if (nextStimulationResponse?.IsShortWizard == true)
                {
	                subPage = new PrepareHeadsetSimpleSubPage() { StimulationSession = CurrentStimulationSession };
                }
                else
                {
	                subPage = new PrepareHeadsetChatActivitySubPage() { StimulationSession = CurrentStimulationSession };
                }
                
                await SubPageContainer.PresentSubPage(subPage, SubPageTransition.SlideHorizontal);
            }
        }

        /// <summary>
        /// Also reached through the app manager's InClinicStimulationButtonClicked event. Unlike
        /// the normal button it does nothing while a session is stimulating, skips the
        /// mandatory-item, schedule and terms checks, and always uses the simple preparation page.
        /// </summary>
        private async void OnInClinicStimulationButtonClicked(object sender, EventArgs e)
        {
            if (CurrentStimulationSession != null && CurrentStimulationSession.IsStimulating)
            {
                return;
            }

            var clinic = await App.AppManager.UserManager.ClinicianClinicConnectionsResponseCacher.LoadCachedResponse();

            // A null cached response and IsActiveClinician == false are both rejected, and the
            // attempt is reported to the tracking manager.
            if (clinic?.IsActiveClinician != true)
            {
                App.AppManager.TrackingManager.TrackError(new Exception("Non-clinician tried to start an in-clinic stimulation."), true);
                return;
            }
            
            this.InitStimulationSession();
            // InitStimulationSession may leave no session, in which case nothing is presented.
            if (CurrentStimulationSession == null)
            {
                return;
            }
            // The flag is set before the preparation page is created, so that page is given a
            // session already marked as in-clinic.
            CurrentStimulationSession.IsInClinicSession = true;

            BaseSubPage subPage = new PrepareHeadsetSimpleSubPage()
            {
                StimulationSession = CurrentStimulationSession
            };
            
            await SubPageContainer.PresentSubPage(subPage, SubPageTransition.SlideHorizontal);
        }

        private void InitStimulationSession()
        {
            // The app manager creates the session and CurrentStimulationSession exposes it; the
            // handlers below go on that new instance only.
            App.AppManager.InitNewStimulationSession();
            
            if (CurrentStimulationSession == null)
            {
                return;
            }
            
            CurrentStimulationSession.Disposed += StimulationSession_Disposed;
            CurrentStimulationSession.StateChanged += StimulationSession_StateChanged;
            CurrentStimulationSession.StimulationTimer.Elapsed += StimulationTimer_Elapsed;
        }

        /// <summary>
        /// Works on the disposed sender rather than CurrentStimulationSession, which may already
        /// refer to a newer session, so exactly the handlers attached in InitStimulationSession are
        /// removed from it.
        /// </summary>
        private void StimulationSession_Disposed(object sender, EventArgs e)
        {
            var session = sender as StimulationSessionController;
            if (session == null)
            {
                return;
            }
            session.Disposed -= StimulationSession_Disposed;
            session.StateChanged -= StimulationSession_StateChanged;
            session.StimulationTimer.Elapsed -= StimulationTimer_Elapsed;
        }

        /// <summary>
        /// Turns session states into sub-page navigation and then refreshes the stimulation button.
        /// Only NullReferenceException is caught and reported to App Center Crashes; any other
        /// exception leaves this async void handler.
        /// </summary>
        private async void StimulationSession_StateChanged(object sender, StimulationSessionState state)
        {
	        try
	        {
		        if (CurrentStimulationSession == null)
		        {
			        return;
		        }

		        // The screen is kept on exactly while the session reports IsStimulating, and is
		        // released on any later change.
		        DeviceDisplay.KeepScreenOn = CurrentStimulationSession.IsStimulating;

		        BaseSubPage newSubPage;

		        switch (state)
		        {
			        case StimulationSessionState.RampingUp:
			        case StimulationSessionState.RampingDown:
				        newSubPage = new RampingStimulationSubPage();
				        await SubPageContainer.PresentSubPage(newSubPage, SubPageTransition.Fade);
				        // Checks the session's current State rather than the state argument,
				        // because a pause may have arrived during the await above; if it did, the
				        // paused sub-page is left in place.
				        if (CurrentStimulationSession.State != StimulationSessionState.Paused)
				        {
					        await SubPageContainer.DismissPageTypes(new[] { typeof(PausedStimulationSubPage) }, SubPageTransition.None);
				        }

				        break;
			        case StimulationSessionState.CurrentHold:
				        var stimulationPageTypes = new[] { typeof(RampingStimulationSubPage), typeof(PausedStimulationSubPage) };
				        var currentSubPage = SubPageContainer.CurrentSubPage;
				        // Array.IndexOf returns -1 for a null type, so a missing current sub-page
				        // dismisses nothing; pages are dismissed only when one of the two
				        // stimulation pages is on top.
				        if (System.Array.IndexOf(stimulationPageTypes, currentSubPage?.GetType()) > -1)
				        {
					        await SubPageContainer.DismissPageTypes(stimulationPageTypes, SubPageTransition.Fade);
				        }

				        break;
			        case StimulationSessionState.Paused:
				        // The paused page is presented first and the ramping page is then removed
				        // behind it without a transition, so no other page shows in between.
				        await SubPageContainer.PresentSubPage(new PausedStimulationSubPage(CurrentStimulationSession), SubPageTransition.Fade);
				        await SubPageContainer.DismissPageTypes(new[] { typeof(RampingStimulationSubPage) }, SubPageTransition.None);
				        break;
			        case StimulationSessionState.Finished:
				        // The schedule reload is started but not awaited.
				        App.AppManager.UserManager.StimulationScheduleResponseCacher.LoadResponse(); // We run this here in order to start the next stimulation as soon as we can
				        // On Finished the finished page is presented before the ramping and paused
				        // pages are cleared, which the check-in step relies on to place its page
				        // behind it.
				        await SubPageContainer.PresentSubPage(new FinishedStimulationSubPage(), SubPageTransition.Fade);
				        await SubPageContainer.DismissPageTypes(new[] { typeof(RampingStimulationSubPage), typeof(PausedStimulationSubPage) }, SubPageTransition.None);
				        await HandleCheckInSessionAfterStimulation(state);
				        break;
			        case StimulationSessionState.Aborted:
				        App.AppManager.UserManager.StimulationScheduleResponseCacher.LoadResponse(); // We run this here in order to start the next stimulation as soon as we can
				        // On Aborted no result page is shown; the stimulation pages are dismissed
				        // with a slide, and any check-in page is presented directly.
				        await SubPageContainer.DismissPageTypes(new[] { typeof(RampingStimulationSubPage), typeof(PausedStimulationSubPage) }, SubPageTransition.SlideHorizontal);
				        await HandleCheckInSessionAfterStimulation(state);
				        break;
		        }

		        StimulationButton.UpdateCurrentStimulationSession(CurrentStimulationSession);
	        }
	        catch (NullReferenceException ex)
	        {
		        Crashes.TrackError(ex);
	        }
        }

        private void StimulationTimer_Elapsed(object sender, EventArgs e)
        {
            if (CurrentStimulationSession == null)
            {
                return;
            }
            // Passes the session's PercentDone to the button on each timer tick; ticks after the
            // session is cleared are ignored.
            StimulationButton.UpdateProgress(CurrentStimulationSession.PercentDone);
        }

        private async void Headset_OnError(HeadsetErrorCode error, string exceptionMessage)
        {
            // The alert is awaited first, so the BatteryLow disconnect runs only once that alert's
            // task completes.
            await ShowStimulationErrorAlert(error);
            await HandleHeadsetError(error);
        }

        private async Task ShowStimulationErrorAlert(HeadsetErrorCode errorCode)
        {
            // StimulationTimeExceeded shows no alert, the self-test faults share one two-paragraph
            // message, and every other code gets a generic message followed by the enum name.
            switch (errorCode)
            {
                case HeadsetErrorCode.ChargerConnected:
                    await Alert.Show(this, Lang.PositionHeadsetScreen_Charger_connected, Lang.PositionHeadsetScreen_Charger_connected_message, Lang.Alert_close);
                    break;
                case HeadsetErrorCode.BatteryLow:
                    await Alert.Show(this, Lang.App_low_battery, Lang.PositionHeadsetScreen_Low_battery_message, Lang.Alert_close);
                    break;
                case HeadsetErrorCode.CrOverResistance:
                    await Alert.Show(this, Lang.PositionHeadsetScreen_Head_connection_lost, Lang.PositionHeadsetScreen_Head_connection_lost_message, Lang.Alert_close);
                    break;
                case HeadsetErrorCode.NotEnoughTicketTime:
                    await Alert.Show(this, Lang.App_Headset_error, Lang.PositionHeadsetScreen_NotEnoughTicketTime_Message, Lang.Alert_close);
                    break;
                case HeadsetErrorCode.StimulationTimeExceeded:
                {
                    break;
                }
                case HeadsetErrorCode.SelfTestFault:
                case HeadsetErrorCode.SelfTestFaultChargePump:
                case HeadsetErrorCode.SelfTestFaultCrDriver:
                case HeadsetErrorCode.SelfTestFaultSinkOverCurrentProtection:
                case HeadsetErrorCode.SelfTestFaultBoostDriver:
                case HeadsetErrorCode.SelfTestFaultVrefDisableOnEstop:
                case HeadsetErrorCode.SelfTestFaultNpnCrBjt:
                case HeadsetErrorCode.SelfTestFaultCr2v5NotShorted:
                case HeadsetErrorCode.SelfTestFaultCr22v5NotShorted:
                    {
                    // The result is the first paragraph, a blank line, then the second paragraph,
                    // a space and the enum name, e.g. "…selftestfault_2 text
                    // SelfTestFaultCrDriver".
                    var message = Lang.PositionHeadsetScreen_Headset_error_selftestfault_1
                                  + NewLine + NewLine
                                  + Lang.PositionHeadsetScreen_Headset_error_selftestfault_2
                                  + " " + errorCode.ToString();
                    await Alert.Show(this, Lang.App_Headset_error, message, Lang.Alert_close);
                    break;
                }
                default:
                    await Alert.Show(this, Lang.App_Headset_error, Lang.PositionHeadsetScreen_Headset_error_message + errorCode.ToString(), Lang.Alert_close);
                    break;
            }
        }
        
        private async Task HandleHeadsetError(HeadsetErrorCode errorCode)
        {
          
            // Only BatteryLow changes the headset connection; every other code is handled by the
            // alert alone.
            if (errorCode == HeadsetErrorCode.BatteryLow)
            {
                await App.AppManager.Headset.DisconnectWhenTakenOff();
            }
          
        }

        #endregion

        #region PiP

        public void OnEnterPiP()
        {
            this.SubPageContainer.OnEnterPip();
        }

        public async Task OnExitPiP()
        {
            // The container is told about the PiP exit only after a 500 ms delay, and callers that
            // await this method wait for it.
            await Task.Delay(500);
            this.SubPageContainer.OnExitPip();
        }

        #endregion

        public void OnAppResumed()
        {
            // The current sub-page is notified again on resume; the three refresh calls after it
            // are not awaited.
            SubPageContainer.CurrentSubPage?.OnAppeared();
            App.AppManager.PopupsManager.CheckForClinicInvitations();
            App.AppManager.UserManager.ClinicianClinicConnectionsResponseCacher.LoadResponse();
			App.AppManager.UserManager.NextStimulationCacher.LoadResponse();
        }

        private void PopupsManager_NewPopup(PopupType popUpType)
        {
            // A popup is shown only when the headset is not stimulating, no popup is already
            // presenting, and the overview page is current; otherwise the request is dropped and
            // not queued.
            if (App.AppManager.Headset.IsStimulating)
            {
                return;
            }

            if (App.AppManager.PopupsManager.IsPresenting)
            {
                return;
            }

            var wrapper = SubPageContainer;
            if (wrapper == null)
            {
                return;
            }

            if (!(SubPageContainer.CurrentSubPage is ProgramOverviewSubPage))
            {
                return;
            }

            switch (popUpType)
            {
                case PopupType.StimulationEnabled:
                    wrapper.PresentSubPage(new StimulationEnabledPopup(), SubPageTransition.SlideVertical);
                    // Each popup that is actually presented is reported back through
                    // IsPopupPresenting, which feeds the IsPresenting check above.
                    App.AppManager.PopupsManager.IsPopupPresenting(true, PopupType.StimulationEnabled);
                    break;
                case PopupType.ClinicInvitation:
                    if (SubPageContainer.CurrentSubPage is ClinicInvitationPopup)
					{
						return;
					}
                    // Clinic and headset-account invitations need their model or owner email on
                    // the popups manager; without it nothing is shown or marked as presenting.
                    if (App.AppManager.PopupsManager.ClinicModel != null)
					{
						var clinicVm = new ClinicViewModel(App.AppManager.PopupsManager.ClinicModel, SubPageContainer);
						wrapper?.PresentSubPage(new ClinicInvitationPopup(clinicVm), SubPageTransition.SlideVertical);
						App.AppManager.PopupsManager.IsPopupPresenting(true, PopupType.ClinicInvitation);
					}
                    break;
                case PopupType.HeadsetAccountInvitation:
                    if (App.AppManager.PopupsManager.OwnerEmail != null)
                    {
                        wrapper.PresentSubPage(new HeadsetAccountInvitationPopup(App.AppManager.PopupsManager.OwnerEmail), SubPageTransition.SlideVertical);
                        App.AppManager.PopupsManager.IsPopupPresenting(true, PopupType.HeadsetAccountInvitation);
                    }
                    break;
                case PopupType.StimulationResetAvailable:
					wrapper.PresentSubPage(new StimulationResetAvailablePopup(), SubPageTransition.SlideVertical);
					App.AppManager.PopupsManager.IsPopupPresenting(true, PopupType.StimulationResetAvailable);
					break;
            }
        }

        private void NotificationManager_PaymentFailedNotificationTapped(string orderUrl, string cancellationUrl)
        {
	        // The URLs from the tapped notification are passed unchanged to the payment-failed
	        // page.
	        SubPageContainer?.PresentSubPage(new PaymentFailedSubPage(orderUrl, cancellationUrl), SubPageTransition.SlideHorizontal);
        }

        private void NotificationManager_AdherenceAlertNotificationTapped()
        {
	        SubPageContainer?.PresentSubPage(new AdherenceAlertSubPage(), SubPageTransition.SlideHorizontal);
        }
        
        /// <summary>
        /// Handles pain rating request from the check-in session after stimulation.
        /// </summary>
        /// <param name="state">The stimulation session state.</param>
        private async Task HandleCheckInSessionAfterStimulation(StimulationSessionState state)
        {
		    // Called only for Finished and Aborted. On Finished the check-in page goes behind the
		    // finished page just presented, and on Aborted, where no result page exists, it is
		    // presented directly.
		    var session = App.AppManager.CurrentStimulationSession;
		    if (this.SubPageContainer == null)
		    {
		        return;
		    }
		    
		    if (session != null && session.ShouldAskPainRating)
		    {
				if (state == StimulationSessionState.Finished)
				{
					SubPageContainer.AddSubPageBehindCurrent(new FirstStimulationCheckInSubPage());
				}
				else
				{
					await SubPageContainer.PresentSubPage(new FirstStimulationCheckInSubPage(), SubPageTransition.SlideHorizontal);
				}
		    }
        }
        
        private void UserManager_UserLogOut(UserModel user)
        {
	        // Reverses the app-manager and container subscriptions made in
	        // InitializeMainPageState; the toolbar, headset and session handlers are not touched
	        // here.
	        SubPageContainer.CurrentSubPageWillChange -= SubPageContainer_OnCurrentSubPageWillChange;
	        App.AppManager.PopupsManager.NewPopup -= PopupsManager_NewPopup;
	        App.AppManager.StimulationButtonClicked -= OnStimulationButtonClicked;
	        App.AppManager.InClinicStimulationButtonClicked -= OnInClinicStimulationButtonClicked;
	        App.AppManager.NotificationManager.PaymentFailedNotificationTapped -= NotificationManager_PaymentFailedNotificationTapped;
	        App.AppManager.NotificationManager.AdherenceAlertNotificationTapped -= NotificationManager_AdherenceAlertNotificationTapped;
	        App.AppManager.UserManager.UserLogOut -= UserManager_UserLogOut;
        }
    }
}
