/*
 * Drives a chat session view. It listens to a ChatSessionController, turns each user message into
 * a typed chat view model in an observable collection, and tracks the message awaiting the user's
 * reply through InputMessage and its change event. New messages are revealed one at a time, each
 * delayed by an amount based on the previous message's length and a text speed multiplier. A
 * loading indicator is shown between messages when the wait runs long. StartSession must be called
 * first: it subscribes to the controller and either restores existing messages at once or replays
 * them with delays.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using ElraVo.Localization;
using ElraVo.Models;
using ElraVo.SessionControllers;
using ElraVo.Utils;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace ElraVo.ViewModels
{
    public class SessionChatViewModel
    {
        /// <summary>
        /// Delays in milliseconds: the base delay per message, the wait before a loading indicator
        /// appears, the caps for later and for first messages in a batch, and the extra time per
        /// letter of the previous message.
        /// </summary>
        private const int AddMessageTimeout = 500;
        private const int ShowLoadingTimeout = 300;
        private const int MaxMessageTimeout = 5000;
        private const int MaxMessageTimeoutAfterResponse = 1500;
        private const int MessageTimeoutPerLetter = 20;

        /// <summary>
        /// Scales the message delays. A value below 1 shortens the base delay, while a value above
        /// 1 lengthens only the per-letter part, because the base is capped at a factor of 1.
        /// </summary>
        public float TextTimeoutMultiplier;
        UserMessageModel inputMessage;
        /// <summary>
        /// Setting this raises InputMessageChanged every time, even when the value is unchanged or
        /// null.
        /// </summary>
        UserMessageModel InputMessage
        {
            get => inputMessage;
            set
            {
                inputMessage = value;
                InputMessageChanged?.Invoke(inputMessage);
            }
        }

        public ChatSessionController SessionController { get; }

        /// <summary>
        /// InitViewModels replaces this collection instead of clearing it, so a listener attached
        /// to an earlier instance stops seeing updates.
        /// </summary>
        public ObservableCollection<ChatViewModel> MessageViewModels
        {
            get;
            private set;
        } = new ObservableCollection<ChatViewModel>();

        public delegate void InputMessageChangedEventHandler(UserMessageModel message);
        public event InputMessageChangedEventHandler InputMessageChanged;

        public SessionChatViewModel(ChatSessionController sessionController, float textTimeoutMultiplier)
        {
            SessionController = sessionController;
            TextTimeoutMultiplier = textTimeoutMultiplier;
        }

        /// <summary>
        /// Each call attaches the controller handlers again, so call this once per instance; a
        /// second call would make every controller update run twice.
        /// </summary>
        public void StartSession()
        {
            SessionController.MessagesAdded += OnMessagesAdded;
            SessionController.MessagesRemoved += OnMessagesRemoved;
            // Starts from a new, empty collection.
            InitViewModels(null);

            // A finished session shows its whole history at once, with no pending input.
            if (SessionController.CompletedSessionLoaded)
            {
                AddMessages(SessionController.Messages);
                InputMessage = null;

            }
            else
            {
                // More than two messages counts as a resumed session: the history appears without
                // delays, and input resumes only if the last message needs a response. Two or
                // fewer messages are replayed through OnMessagesAdded with delays, behind a
                // loading indicator that the first message replaces.
                if(SessionController.Messages.Count > 2)
                {
                    AddMessages(SessionController.Messages);
                    var lastMessage = SessionController.Messages[SessionController.Messages.Count - 1];
                    InputMessage = lastMessage.NeedsResponse ? lastMessage : null;
                }
                else
                {
                    MessageViewModels.Add(new ChatLoadingViewModel());
                    OnMessagesAdded(SessionController.Messages);
                }
            }
        }

        /// <summary>
        /// Declared async void, so the caller, including an event raiser, continues as soon as the
        /// first delay starts; the rest of the loop resumes after each await.
        /// </summary>
        async void OnMessagesAdded(IList<UserMessageModel> messages, bool useDelay = true)
        {
            CacheImages(messages);

            for (var messageIndex = 0; messageIndex < messages.Count; messageIndex++)
            {
                var message = messages[messageIndex];
                var isLastMessageAdded = messageIndex == (messages.Count - 1); // The 'added' label determines that it has been added to the list, but not necessarily shown

                if (useDelay)
                {
                    // The first message in a batch counts a previous length of 0 and a 1500 cap,
                    // so with a multiplier of 1 it waits 500 ms. A later message that follows a
                    // 100-letter one waits 500 + 100 × 20 × 1 = 2500 ms, which is under the 5000
                    // cap.
                    var previousMessage = messageIndex > 0 ? messages[messageIndex - 1] : null;
                    var previousMessageLength = previousMessage == null ? 0 : previousMessage.Text.Length;
                    var maxDelay = messageIndex == 0 ? MaxMessageTimeoutAfterResponse : MaxMessageTimeout;
                    await DelayNextMessage(previousMessageLength, maxDelay);
                }

                AddMessage(message);

                // A message that needs a reply becomes the input target, and the last message
                // without one clears the input. Any other message is followed by a delayed loading
                // indicator, which the next message replaces.
                if (message.NeedsResponse)
                {
                    InputMessage = message;
                }
                else if (isLastMessageAdded)
                {
                    InputMessage = null;
                }
                else
                {
                    AddLoadingIndicator();
                }
            }
        }

        /// <summary>
        /// Ignores which messages were removed and rebuilds the list from the controller's current
        /// messages, with no delays and no image preloading; InputMessage is left unchanged.
        /// </summary>
        void OnMessagesRemoved(IList<UserMessageModel> messages)
        {
            MessageViewModels.Clear();
            foreach (var message in SessionController.Messages)
            {
                AddMessage(message);
            }
        }

		/// <summary>
		/// Starts loading the thumbnail of each non-null message through FFImageLoading so the
		/// image is ready when its view model is shown; messages without media or without a
		/// thumbnail URL are skipped.
		/// </summary>
		void CacheImages(IEnumerable<UserMessageModel> messages)
		{
			if (messages != null && messages.Any())
			{
				foreach (var message in messages)
				{
					if (message != null)
					{
						if (message.Media?.ThumbnailUrl != null)
						{ 
							FFImageLoading.ImageService.Instance.LoadUrl(message.Media.ThumbnailUrl).Preload();
						}
					}
					
				}
			}
		}
        /// <summary>
        /// Reads the multiplier from the current user's settings, not TextTimeoutMultiplier, and
        /// caps it at 1: a multiplier of 0.5 gives 150 ms, and 2 gives 300 ms.
        /// </summary>
        int GetLoadingIndicatorTimeout()
        {
            return (int)(ShowLoadingTimeout * Math.Min(App.AppManager.UserManager.CurrentUserSettings.TextTimeoutMultiplier, 1));
        }

        /// <summary>
        /// Static, so one indicator instance is shared by every chat view model.
        /// </summary>
        static ChatLoadingViewModel loadingIndicatorViewModel = new ChatLoadingViewModel();

        #region Messages

        /// <summary>
        /// With a multiplier of 2 after a 200-letter message, the delay is 500 + 200 × 20 × 2 =
        /// 8500, which the cap cuts to 5000 ms.
        /// </summary>
        async System.Threading.Tasks.Task DelayNextMessage(int prevMessageLength, int maxDelay)
        {
            // Set a base delay based on the text multiplier
            var delay = (int)(AddMessageTimeout * Math.Min(TextTimeoutMultiplier, 1));

            // Add an extra delay based on the message length of the previous message
            delay += (int)(prevMessageLength * MessageTimeoutPerLetter * TextTimeoutMultiplier);

            // Logs the delay before the cap is applied.
            Console.WriteLine($"Message timeout: {delay}");

            // Cap the delay with a set max length
            delay = delay > maxDelay ? maxDelay : delay;

            await System.Threading.Tasks.Task.Delay(delay);
        }

        /// <summary>
        /// Fills the new collection synchronously, in message order and with no delays.
        /// </summary>
        void InitViewModels(IList<UserMessageModel> messages)
        {
            MessageViewModels = new ObservableCollection<ChatViewModel>();
            if (messages != null)
            {
                foreach (var message in messages)
                {
                    AddMessage(message);
                }
            }
        }

        /// <summary>
        /// Preloads images first, then rebuilds the whole collection from the given list.
        /// </summary>
        void AddMessages(IList<UserMessageModel> messages)
        {
            CacheImages(messages);
            InitViewModels(messages);
        }

        /// <summary>
        /// The type checks run in order: "madrs-results" comes first; a link needs media, Type
        /// "link" and text with a value; any other message with media gets a media view model;
        /// everything else is a plain message.
        /// </summary>
        void AddMessage(UserMessageModel message)
        {
            //Create the appropriate viewmodel based on the type of message
            ChatMessageViewModel viewModel;
            if (message.Type == "madrs-results")
            {
                viewModel = new ChatMadrsResultsMessageViewModel();
            }
            else if (message.Media != null && message.Type == "link" && message.Text.HasValue())
            {
                viewModel = new ChatLinkMessageViewModel();
            }
            else if (message.Media != null)
            {
                viewModel = new ChatMediaMessageViewModel();
            }
            else
            {
                viewModel = new ChatMessageViewModel();
            }

            viewModel.Message = message;
            // An InvalidOperationException raised while adding is reported to App Center and
            // swallowed, so the caller's loop continues; the message's response is then skipped as
            // well.
            try
            {
                AddMessageViewModel(viewModel);

                // Add possible response
                if (message.HasResponse)
                {
                    // The response view model is placed right after its message.
                    AddResponse(message);
                }
            }
            catch (InvalidOperationException ex)
            {
                Crashes.TrackError(ex);
            }
        }
            
		public void AddResponse(UserMessageModel message)
		{
			ChatResponseViewModel viewModel;
            // Only ResponseType "image" gets a media response; any other value, including null,
            // gets a plain one.
            if (message.ResponseType == "image")
            {
                viewModel = new ChatMediaResponseViewModel();
            }
            else
            {
                viewModel = new ChatResponseViewModel();
			}

			viewModel.Message = message;
			AddMessageViewModel(viewModel);
		}

        /// <summary>
        /// Keeps at most one trailing loading indicator: a new view model takes the indicator's
        /// slot instead of being appended after it.
        /// </summary>
        void AddMessageViewModel(ChatMessageViewModel messageViewModel)
        {
            // Replace the last message (loading indicator) with the new message
            if (MessageViewModels.Count > 0 && MessageViewModels[MessageViewModels.Count - 1] is ChatLoadingViewModel)
            {
                MessageViewModels[MessageViewModels.Count - 1] = messageViewModel;
            }
            else
            {
                MessageViewModels.Add(messageViewModel);
            }
        }

		// Display loading indicator after an aribtrarily short amount of time, so that quick replies don't have a flashing indicator
        public void AddLoadingIndicator()
        {
            // After a delay, if the message may still hasn't been created (e.g. in the case of network operations, these should not be blocking), display a loading indicator
			ChatViewModel mostRecentMessageViewModel = MessageViewModels[MessageViewModels.Count - 1];
			// Needs a non-empty collection, because the last item is read directly. If that item
			// is already an indicator, nothing is scheduled.
			if (!(mostRecentMessageViewModel is ChatLoadingViewModel))
			{
                // The indicator appears only if the same item is still last when the timer fires.
                // The shared instance is added, so AddMessageViewModel's type test later replaces
                // it.
                Observable
                            .Timer(TimeSpan.FromMilliseconds(GetLoadingIndicatorTimeout()))
							.Subscribe((count) => Device.BeginInvokeOnMainThread(() => {
                                // The indicator is added only if no new message arrived during the
                                // wait. The timer callback can run off the UI thread, so the check
                                // runs on the main thread.
                                if (mostRecentMessageViewModel == MessageViewModels[MessageViewModels.Count - 1])
                                {
                                    MessageViewModels.Add(loadingIndicatorViewModel);
                                }
							}));
			}
        }

        /// <summary>
        /// Shows a retry entry for the given message, taking the place of a trailing loading
        /// indicator if one is last.
        /// </summary>
        public void AddRetryMessage(UserMessageModel originalMessage)
        {
            var viewModel = new ChatRetryMessageViewModel();
            viewModel.Message = originalMessage;
            AddMessageViewModel(viewModel);
        }

        #endregion
    }
}
