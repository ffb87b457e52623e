/*
 * Shows one chat session and lets the user answer it. The static factories get a session
 * controller by creating, resuming or asking the user, and the constructor stores it. OnAppearing
 * builds a SessionChatViewModel, wires up events and binds the message list. When the view model
 * reports a message that needs a response, a matching input view is swapped into the input area:
 * its height changes animate the grid row, and its selections go to OnOptionSelected.
 * OnOptionSelected either sends the response at once or presents an activity sub page that sends
 * it later through a callback. When the controller reports Finished, the page presents a
 * finished-session page and removes itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FFImageLoading;
using ElraVo.Api;
using ElraVo.Api.V2;
using ElraVo.Localization;
using ElraVo.Managers;
using ElraVo.ViewModels;
using ElraVo.Headset;
using ElraVo.Models;
using ElraVo.SessionControllers;
using ElraVo.SubPages.ChatActivitySubPages;
using ElraVo.SubPages.Headset;
using ElraVo.Utils;
using ElraVo.Views;
using ElraVo.Views.ChatInputViews;
using Microsoft.AppCenter.Crashes;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;


namespace ElraVo.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatSubPage : BaseSubPage
    {
        /// <summary>
        /// Input view for the pending message. It is null until the first message that needs a
        /// response arrives, and is replaced for each later one.
        /// </summary>
        BaseChatInputView currentInputView;
        /// <summary>
        /// Created anew in OnAppearing, so it is null before the page first appears; several
        /// methods check for that.
        /// </summary>
        SessionChatViewModel sessionViewModel;
        readonly ChatSessionController sessionController;
        /// <summary>
        /// Set while a list tap is being handled and cleared 350 ms after handling ends, so taps in
        /// that window are ignored.
        /// </summary>
        private bool listItemTapped;

        public ChatSubPage(ChatSessionController sessionController)
        {
            InitializeComponent();
            this.sessionController = sessionController;
            // Falls back to an empty title when the user session has no Session.
            Title = sessionController.UserSession.Session?.Title ?? "";
            ShowToolbarBackButton = true;
            UseBottomSafeAreaiOS = true;
            // Initial state only; OnStimulationStatusChanged keeps it current while subscribed.
            ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
        }

        #region General

        /// <summary>
        /// Returns a page for the session with this id, or null. Null comes after an API failure,
        /// once the alert has been shown, or when the user closes the resume sheet without choosing
        /// either button.
        /// </summary>
        public static async Task<ChatSubPage> InitStartedSessionChatSubPage(string sessionId)
        {
            var sessionManager = App.AppManager.ChatSessionManager;
            try
            {
                var resumeUserSessionId = await sessionManager.GetResumableSession(sessionId);

                // Stays empty when there is nothing to resume, so the first branch below is taken.
                string answer = string.Empty;
                if(resumeUserSessionId != null){
                    //Ask user if they want to resume or start new session
                    answer = await ActionSheet.ShowImplicitCancel(Lang.ResumeSessionAlert_text,
                                                    new string[]{Lang.ResumeSessionAlert_ResumeButton_title, Lang.ResumeSessionAlert_RestartButton_title});
                }
                // No resumable session, or a resumable one and Restart chosen, starts a new
                // session. Choosing Resume resumes the old one. Any other answer falls through to
                // return null.
                if(resumeUserSessionId == null || answer == Lang.ResumeSessionAlert_RestartButton_title){
                    Console.WriteLine("Starting session: " + sessionId);
                    // The local time zone display name is passed along with the session id.
                    var newSessionController = await sessionManager.CreateSession(TimeZoneInfo.Local.DisplayName, sessionId);
                    return new ChatSubPage(newSessionController);
                } else if (answer == Lang.ResumeSessionAlert_ResumeButton_title){
                    Console.WriteLine("Resuming user session: " + resumeUserSessionId);
                    var resumedSessionController = await sessionManager.ResumeSession(resumeUserSessionId, TimeZoneInfo.Local.DisplayName);
                    return new ChatSubPage(resumedSessionController);
                }
            }
            catch (ApiClientException exception)
            {
                await Alert.ShowFromException(exception);
            }
            return null;
        }
        /// <summary>
        /// Resumes an existing user session by its id. Returns null after showing an alert when the
        /// API call fails.
        /// </summary>
        public static async Task<ChatSubPage> InitReviewCompletedChatSubPage(string userSessionId)
        {
            try
            {
                var resumedSessionController = await App.AppManager.ChatSessionManager.ResumeSession(userSessionId, TimeZoneInfo.Local.DisplayName);
                return new ChatSubPage(resumedSessionController);
            }
            catch (ApiClientException exception)
            {
                await Alert.ShowFromException(exception);
            }
            return null;
        }


        #endregion


        #region Lifecycle

        public override void OnAppearing()
        {
            base.OnAppearing();
            // A fresh view model each time the page appears, built with the user's text timeout
            // multiplier.
            sessionViewModel = new SessionChatViewModel(sessionController, App.AppManager.UserManager.CurrentUserSettings.TextTimeoutMultiplier);

            // Attached before StartSession so the handler is in place from the start of the
            // session.
            sessionViewModel.InputMessageChanged += SessionViewModel_InputMessageChanged;
            sessionViewModel.StartSession();
            sessionViewModel.MessageViewModels.CollectionChanged += (sender, e) =>
            {
                ScrollToBottom(animate: true);
            };
            // These two subscriptions are removed again in OnRemoved.
            sessionController.StateChanged += SessionController_StateChanged;
            App.AppManager.Headset.StimulationStatusChanged += OnStimulationStatusChanged;
            // Runs after the view model exists because it binds the view model's message
            // collection.
            SetupChatList();
        }

        public override void OnAppeared()
        {
            base.OnAppeared();
            // Forwards lifecycle calls to the current input view, if one has been created.
            currentInputView?.OnAppeared();
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            currentInputView?.OnDisappearing();
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            sessionController.StateChanged -= SessionController_StateChanged;
            App.AppManager.Headset.StimulationStatusChanged -= OnStimulationStatusChanged;
        }


        void OnStimulationStatusChanged(HeadsetStimulationStatus status)
        {
            ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
        }

        #endregion

        #region ChatList

        void SetupChatList()
        {
            // Binds the live collection, so added messages appear without rebinding; the template
            // selector picks a cell for each message view model.
            ChatListView.ItemsSource = sessionViewModel?.MessageViewModels;
            ChatListView.ItemTemplate = new Views.Cells.Chat.ChatMessageTemplateSelector();
            ChatListView.HasUnevenRows = true;
            // Selection is off; taps are handled through ItemTapped instead.
            ChatListView.SelectionMode = ListViewSelectionMode.None;
            ChatListView.ItemTapped += ChatListView_ItemTapped;
            ChatListView.VerticalScrollBarVisibility = ScrollBarVisibility.Always;
            ChatListView.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetRowAnimationsEnabled(false);
        }

        /// <summary>
        /// Dispatches by view model type: tappable media by provider, link messages by URL, and
        /// earlier responses by offering to change the answer. Other items do nothing.
        /// </summary>
        async void ChatListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            //HACK: This added block to avoid taps multiple taps
            if(listItemTapped){
                return;
            }
            listItemTapped = true;

            try
            {
                switch (e.Item)
                {
                    // Only media flagged as tappable reacts. An unknown provider throws, and because
                    // this is an async void handler the exception is not caught here; the finally
                    // block still clears listItemTapped.
                    case ChatMediaMessageViewModel mediaMessageViewModel when mediaMessageViewModel.Media != null && mediaMessageViewModel.Media.IsTappable:
                        {
                            switch (mediaMessageViewModel.Media.Provider)
                            {
                                case "link":
                                    await OpenLink(mediaMessageViewModel);
                                    break;
                                case "image-store":
                                    if (ParentContainer != null)
                                    {
                                        await ParentContainer.PresentSubPage(new ImageActivitySubPage(mediaMessageViewModel.Media?.Url ?? ""), SubPageTransition.SlideHorizontal);
                                    }
                                    break;
                                // If this video is the latest message and carries an option that
                                // starts an external activity, that option is selected as if
                                // chosen; otherwise the video opens in a sub page.
                                case "youtube":
                                    if (AttemptSimulateResponseTap(mediaMessageViewModel))
                                    {
                                        break;
                                    }
                                    await ShowVideo(mediaMessageViewModel);
                                    break;
                                default:
                                    throw new NotSupportedException("Item does not perform any action when it is clicked.");
                            }
                            break;
                        }
                    case ChatLinkMessageViewModel linkMessageViewModel when linkMessageViewModel.Media?.Url != null:
                        {
                            await OpenLink(linkMessageViewModel);
                            break;
                        }
                    case ChatResponseViewModel responseViewModel:
                        {
                            await AttemptChangeAnswer(responseViewModel.Message.Id); //to lets the user select a new answer for this question
                            break;
                        }
                }
            }
            finally
            {
                //HACK: wait for 0.35 sec before enabling taps again
                await Task.Delay(350);
                listItemTapped = false;
            }

        }

        /// <summary>
        /// Returns true only when the view model exists, this message is the last item in the list,
        /// and it has an option with StartExternal. The first such option is then passed alone to
        /// OnOptionSelected with a null value.
        /// </summary>
        bool AttemptSimulateResponseTap(ChatMessageViewModel chatMessageViewModel)
        {
            if (sessionViewModel == null)
            {
                return false;
            }
            if (sessionViewModel.MessageViewModels.Last() is ChatMessageViewModel lastMessage && lastMessage.Message.Id == chatMessageViewModel.Message.Id)
            {
                if (chatMessageViewModel.Message.Options != null)
                {
                    foreach (var option in chatMessageViewModel.Message.Options)
                    {
                        if (option.StartExternal)
                        {
                            OnOptionSelected(new[] { option }, null, chatMessageViewModel.Message);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        async Task OpenLink(ChatMediaMessageViewModel messageViewModel)
        {
            // Media messages use ProviderId as the address. Both overloads go through the exit
            // warning before the browser opens.
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(new Uri(messageViewModel.Media?.ProviderId ?? "")));
        }

        async Task OpenLink(ChatLinkMessageViewModel messageViewModel)
        {
            // Link messages use Media.Url as the address.
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(new Uri(messageViewModel.Media?.Url ?? "")));
        }

        async Task ShowVideo(ChatMessageViewModel chatMessageViewModel)
        {
            if (ParentContainer != null)
            {
                // The YouTube page receives the ProviderId, or an empty string when there is none.
                await ParentContainer.PresentSubPage(new YouTubeActivitySubPage(chatMessageViewModel.Media?.ProviderId ?? ""), SubPageTransition.SlideHorizontal);
            }
        }


        /// <summary>
        /// Asks whether to reset the session to the given message. Nothing happens when a completed
        /// session is loaded, when no input view exists, or when input is disabled.
        /// </summary>
        async Task AttemptChangeAnswer(string messageId)
        {
            if (sessionController.CompletedSessionLoaded)
            {
                return;
            }

            if (currentInputView == null)
            {
                return;
            }

            if (!currentInputView.IsInputEnabled)
            {
                return;
            }

            var answer = await ActionSheet.ShowImplicitCancel(Lang.AskIfChangeAswer_Message,
                                                 new string[] { Lang.AskIfChangeAswer_Yes, Lang.AskIfChangeAswer_No });

            if (answer == Lang.AskIfChangeAswer_Yes)
            {
                try
                {
                    // Input is disabled before the reset request. On API failure it is enabled
                    // again after the alert; on success it stays disabled here.
                    currentInputView.IsInputEnabled = false;
                    if (sessionViewModel != null)
                    {
                        await sessionViewModel.SessionController.ResetChatSession(messageId);
                    }
                }
                catch (ApiClientException exception)
                {
                    Console.WriteLine(exception);
                    await Alert.ShowFromException(exception);
                    currentInputView.IsInputEnabled = true;
                }
            }
        }

        #endregion

        #region Input

        /// <summary>
        /// Animates grid row 1 from its current height to neededHeight, then scrolls to the bottom.
        /// Heights are compared rounded to one decimal, so 120.04 and 120.0 count as equal and
        /// nothing animates.
        /// </summary>
        async Task InputView_NeededHeightChanged(double neededHeight)
        {
            var currentHeight = Math.Round(InputViewContainer.Height, 1);

            if (!Math.Round(neededHeight, 1).Equals(currentHeight))
            {
                // The animation starts from the row's height value, not from the container's
                // measured height used in the comparison above.
                var inputRow = ChatSubPageLayout.RowDefinitions[1];
                var animation = new Animation((d) =>
                {
                    inputRow.Height = new GridLength(d);
                },
               inputRow.Height.Value, neededHeight);
                try
                {
                    if (ParentContainer != null)
                    {
                        // Waits for the parent's outgoing transition and this page's incoming one,
                        // so the resize does not run during a page transition.
                        await ParentContainer.WaitForTransitionOut();
                    }

                    await WaitForTransitionIn();
                    Console.WriteLine("NeededHeightChanged animation start " + currentHeight + "->" + neededHeight);
                    // Frames every 25 ms over 200 ms with SinOut easing; the finish handler
                    // scrolls the list so the last message stays visible above the resized input.
                    animation.Commit(InputViewContainer, "InputViewAnimation", 25u, 200u, Easing.SinOut,(d,b)=>{ Console.WriteLine("NeededHeightChanged animation finished " + currentHeight + "->" + neededHeight + " " + InputViewContainer.Height); ScrollToBottom(); });
                }
                catch (Exception exception)
                {
                    // Any failure while waiting or committing is reported to App Center with both
                    // heights and does not propagate.
                    Crashes.TrackError(exception, new Dictionary<string, string>()
                    {
                        { "InputView current height", currentHeight.ToString()},
                        {"InputView needed height", neededHeight.ToString()}
                    });
                }
            }
        }

        /// <summary>
        /// Acts only for a message that needs a response and has none yet. The view type comes from
        /// ResponseType, and unknown types get the single option view.
        /// </summary>
        async void SessionViewModel_InputMessageChanged(UserMessageModel message)
        {
            if (message?.NeedsResponse == true && !message.HasResponse)
            {
                if (currentInputView != null)
                {
                    // Handlers come off the old view first so its events no longer reach this
                    // page.
                    currentInputView.NeededHeightChanged -= InputView_NeededHeightChanged;
                    currentInputView.OptionSelected -= OnOptionSelected;
                }

                var prevInputView = currentInputView;
                currentInputView = message.ResponseType switch
                {
                    "free-text" => new FreeTextChatInputView(),
                    "multiple-choice" => new MultipleOptionsChatInputView(),
                    "image" => new SingleImageChatInputView(),
                    "datetime" => new DateTimeChatInputView(),
                    _ => new SingleOptionChatInputView(),
                };
                currentInputView.NeededHeightChanged += InputView_NeededHeightChanged;
                currentInputView.OptionSelected += OnOptionSelected;

                currentInputView.Message = message;
                currentInputView.IsInputEnabled = true;

                currentInputView.VerticalOptions = LayoutOptions.StartAndExpand;
                currentInputView.Opacity = 0;
                // Added at cell 0,0 on top of the previous view, which is removed only after the
                // new one has faded in over 100 ms, so the area is never empty.
                InputViewContainerLayout.Children.Add(currentInputView, 0, 0);

                await currentInputView.FadeTo(1, 100);
                currentInputView.OnAppeared();

                if (prevInputView != null)
                {
                    InputViewContainerLayout.Children.Remove(prevInputView);
                }

                // On Android, free-text input gets an extra scroll to the bottom after 500 ms.
                if (Device.RuntimePlatform == Device.Android && message.ResponseType == "free-text")
                {
                    await Task.Delay(500); //Aparantly the view just need some time before scrolling to bottom
                    ScrollToBottom();
                }
            }
        }

        /// <summary>
        /// Not awaited by callers. Waits 10 ms, then on the main thread scrolls to the last
        /// message; does nothing when the view model is null or the list is empty.
        /// </summary>
        async void ScrollToBottom(bool animate = true)
        {
            await Task.Delay(10); // hack!
            Device.BeginInvokeOnMainThread(() =>
            {
                if (sessionViewModel != null && sessionViewModel.MessageViewModels.Count > 0)
                {
                    var lastElement = sessionViewModel.MessageViewModels[sessionViewModel.MessageViewModels.Count - 1];
                    ChatListView.ScrollTo(lastElement, ScrollToPosition.MakeVisible, animate);
                }
            });
        }

        /// <summary>
        /// Handles a selection from an input view or from AttemptSimulateResponseTap. If exactly
        /// one option starts an external activity, a sub page is built and handed the callback,
        /// which it calls with its own value. Otherwise the callback runs at once with
        /// responseValue.
        /// </summary>
        async void OnOptionSelected(IList<MessageResponseOptionModel> responseOptions, object responseValue, UserMessageModel message)
        {
            var currentMessage = message;
            // Records options and value on the message, shows the response and a loading
            // indicator, then sends it.
            Action<object> callback = async (callbackResponseValue) =>
            {
                if (sessionViewModel == null || currentMessage == null)
                {
                    return;
                }

                currentMessage.SelectedOptions = responseOptions;
                currentMessage.ResponseValue = callbackResponseValue;

                sessionViewModel.AddResponse(currentMessage);
                sessionViewModel.AddLoadingIndicator();

                try
                {
                    // For an error prompt built below, RetryMessage points to the original failed
                    // message, and that message is sent again instead of the prompt.
                    if(currentMessage.RetryMessage != null){
                        await sessionViewModel.SessionController.RespondToMessage(currentMessage.RetryMessage);
                        currentMessage.RetryMessage.HasResponded = true;
                    } else {
                        await sessionViewModel.SessionController.RespondToMessage(currentMessage);
                    }
                    currentMessage.HasResponded = true;
                }
                catch (ApiClientException exception)
                {

                    // On API failure a local message with one primary button is added. Choosing it
                    // comes back through this method with that message, and its RetryMessage
                    // triggers a resend. Network errors get their own text.
                    var errorMessage = new UserMessageModel
                    {
                        Text = exception is NetworkException ? Lang.ChatNetworkError_message : Lang.ChatRequestError_message,
                        ResponseType = "default-options",
                        Options = new List<MessageResponseOptionModel>() { new MessageResponseOptionModel() { text = Lang.ChatNetworkError_response, primary = true } },
                        RetryMessage = currentMessage
                    };
                    // Keeps every retry pointed at the first failed message. Example: A fails, so
                    // E1.RetryMessage is A. Choosing E1 resends A; if that fails, E2.RetryMessage
                    // is E1.RetryMessage, which is A.
                    errorMessage.RetryMessage = currentMessage.RetryMessage ?? currentMessage;

                    sessionViewModel.SessionController.AddMessages(new List<UserMessageModel>() { errorMessage }, true);
                }

            };

            if (responseOptions != null && responseOptions.Count == 1 && responseOptions[0].StartExternal)
            {
                BaseChatActivitySubPage? subView = null;
                // Video media takes precedence over ActivityType.
                if (currentMessage?.Media?.ProviderId != null && currentMessage.Media.IsVideo)
                {
                    subView = new YouTubeActivitySubPage(currentMessage.Media.ProviderId);
                }
                else
                {
                    switch (currentMessage?.ActivityType)
                    {
                        case "madrs":
                            if (currentMessage.ActivityState is MadrsActivityStateModel madrsActivityState)
                            {
                                if(madrsActivityState.QuestionBackgrounds != null){
                                    foreach(var questionBackground in madrsActivityState.QuestionBackgrounds){
                                        // Question backgrounds are preloaded into the
                                        // FFImageLoading cache before the MADRS page is shown.
                                        FFImageLoading.ImageService.Instance.LoadUrl(questionBackground.BackgroundUrl).Preload();
                                    }
                                }
                                subView = CreateMadrsViewController(madrsActivityState);
                            }
                            break;
                        case "tingle":
                            subView = new PrepareHeadsetChatActivitySubPage()
                            {
                                OnlyTingle = true
                            };
                            break;
                        // The order matters: this Android guard must come before the unguarded
                        // activity-chart case, which takes every other platform.
                        case "activity-chart" when Device.RuntimePlatform == Device.Android:
                            subView = new ActivityChartsSubPageAndroid(true);
                            break;
                        case "activity-chart":
                            subView = new ActivityChartsSubPageIos(true);
                            break;
                        default:
                            subView = new NotImplementedChatActivitySubPage();
                            break;
                    }
                }
                if (subView != null && ParentContainer != null)
                {
                    subView.RespondCallback = callback;
                    await ParentContainer.PresentSubPage(subView, SubPageTransition.SlideHorizontal);
                }
                else
                {
                    throw new Exception("Got no sub view !!!");
                }
            }
            else
            {
                callback(responseValue);
            }
        }

        /// <summary>
        /// Returns null unless both question texts and backgrounds are present; otherwise builds
        /// the page with a fresh result model and the current time.
        /// </summary>
        static BaseChatActivitySubPage? CreateMadrsViewController(MadrsActivityStateModel madrsActivityState)
        {
            if (madrsActivityState.QuestionTexts == null || madrsActivityState.QuestionBackgrounds == null)
            {
                return null;
            }

            return new MadrsChatActivitySubPage(madrsActivityState.QuestionTexts, madrsActivityState.QuestionBackgrounds, new MadrsResultModel(), 0, DateTimeOffset.Now);
        }


        /// <summary>
        /// Only the Finished state is handled; other states are ignored.
        /// </summary>
        async void SessionController_StateChanged(ChatSessionControllerState state)
        {
            if (state == ChatSessionControllerState.Finished)
            {
                await OnSessionFinished();
            }
        }

        async Task OnSessionFinished()
        {
            await App.AppManager.UserManager.UserTreatmentProgramCacher.LoadResponse(null);

            // Pauses one second after the treatment program cacher's LoadResponse call before
            // leaving the chat.
            await Task.Delay(TimeSpan.FromSeconds(1));
            // Key and id fall back to empty strings when the session has no Session.
            var sessionKey = sessionController.UserSession.Session?.Key ?? "";
            var sessionId = sessionController.UserSession.Session?.Id ?? "";
            if (ParentContainer == null)
            {
                return;
            }
            // The finished page is presented before this page is removed from the container.
            await ParentContainer.PresentSubPage(new FinishedSessionSubPage(sessionKey, sessionId), SubPageTransition.Fade);
            RemoveFromParentContainer();
        }

        #endregion

        #region Actions

        /// <summary>
        /// For a completed session, returns true at once. Otherwise starts the confirm dialog
        /// without awaiting it and returns false.
        /// </summary>
        public override bool OnBackButton(bool nativeButton)
        {
            if (sessionController.CompletedSessionLoaded)
            {
                return true;
            }
            ConfirmCloseSession().ContinueWith(
                 task =>
               {
                   if (task.Result)
                   {
                       // ContinueWith may run off the main thread, so dismissing the page and then
                       // stopping the controller is posted to the main thread.
                       MainThread.BeginInvokeOnMainThread(async () =>
                       {
                           await Dismiss();
                           await sessionController.Stop();
                       });
                   }
               }
               );


            return false;
        }

        /// <summary>
        /// Matches by session id; when the session has no Session, only a null sessionId matches.
        /// </summary>
        public override bool IsTreatmentSessionPage(string sessionId)
        {
            return sessionController.UserSession.Session?.Id == sessionId;
        }

        /// <summary>
        /// True when the user picks the end button, false for continue.
        /// </summary>
        async Task<bool> ConfirmCloseSession()
        {
            var message = Lang.EndSessionAlert_resumable_text;
            return await UserDialogs.Instance.ConfirmAsync(message, Lang.EndSessionAlert_title, Lang.EndSessionAlert_EndButton_title, Lang.EndSessionAlert_ContinueButton_title);
        }
        #endregion
    }
}
