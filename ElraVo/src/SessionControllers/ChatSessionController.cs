/*
 * Tracks one chat-based user session: it holds the session model, the local message list and a
 * lifecycle state, and raises events when the state changes or messages are added or removed.
 * RespondToMessage sends the user's answer to the API, appends the returned messages and decides
 * whether the session is finished. ResetChatSession rolls the list back to a given message and
 * appends the server's replacement. A session loaded with status "finished" is read-only: its
 * state is locked and responding throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElraVo.Api;
using ElraVo.Api.V2;
using ElraVo.Models;

namespace ElraVo.SessionControllers
{
    public class ChatSessionController
    {
        public event SessionStateChangedEventHandler StateChanged;
        public event MessageAddedEventHandler MessagesAdded;
        public event MessageRemovedEventHandler MessagesRemoved;

        public delegate void SessionStateChangedEventHandler(ChatSessionControllerState state);
        public delegate void MessageAddedEventHandler(IList<UserMessageModel> messages, bool useDelay = true);
        public delegate void MessageRemovedEventHandler(IList<UserMessageModel> messages);

        public MainApiClient MainApiClient { get; private set; }
        public UserSessionModel UserSession { get; private set; }
        public List<UserMessageModel> Messages { get; private set; }

        public ChatSessionControllerState State { get; private set; } = ChatSessionControllerState.Undefined;
        public bool HasMoreMessages { get; private set; }
        public bool CompletedSessionLoaded => State == ChatSessionControllerState.CompletedSessionLoaded;

        /// <summary>
        /// Replaced in the constructor; the code compares against "finished" and writes "stopped"
        /// on Stop.
        /// </summary>
        public string UserSessionStatus { get; private set; } = "running";

        public ChatSessionController(UserSessionModel userSession, MainApiClient apiClient)
        {
            UserSession = userSession;
            // A null status becomes "" so the string comparisons work; any status other than
            // "finished" starts the controller in Started.
            UserSessionStatus = userSession.Status ?? "";
            MainApiClient = apiClient;
            Messages = new List<UserMessageModel>(50);
            if (UserSessionStatus == "finished")
            {
                // Nothing can subscribe before the constructor returns, so this StateChanged raise
                // reaches no handler; subscribers must read State after construction.
                UpdateState(ChatSessionControllerState.CompletedSessionLoaded);
            }
            else
            {
                UpdateState(ChatSessionControllerState.Started);
            }
        }

        public void AddMessages(IList<UserMessageModel> messages, bool useDelay = true)
        {
            // The list is extended before the event fires, so handlers already see the new
            // messages in Messages.
            Messages.AddRange(messages);
            MessagesAdded?.Invoke(messages, useDelay);
        }

        void UpdateState(ChatSessionControllerState newState)
        {
            // Once CompletedSessionLoaded is set, every call throws, even with the same state,
            // which is why Stop and SaveSessionStatus check it first. Otherwise, setting the
            // current state again is a silent no-op.
            if(State == ChatSessionControllerState.CompletedSessionLoaded)
            {
                throw new Exception("Cannot change state of a completed session under review.");
            }
            else if(newState != State)
            {
                State = newState;
                StateChanged?.Invoke(State);
            }
        }

        /// <summary>
        /// Will be true when the treatment has been finished either while the controller has been running or before starting it.
        /// </summary>
        /// <returns></returns>
        public bool IsFinished()
        {
            return State == ChatSessionControllerState.Finished;
        }

        /// <summary>
        /// Will be true when the user session has been stored as finished either while the controller has been running or before starting it.
        /// </summary>
        /// <returns></returns>
        public bool IsUserSessionFinished()
        {
            return UserSessionStatus == "finished";
        }

        public async Task Stop()
        {
            // Excluding Stopped keeps repeated calls from saving the status again; excluding
            // CompletedSessionLoaded avoids the UpdateState exception.
            if (State != ChatSessionControllerState.Stopped && State != ChatSessionControllerState.CompletedSessionLoaded)
            {
                UpdateState(ChatSessionControllerState.Stopped);

                // A session already stored as "finished" keeps that status instead of being
                // overwritten with "stopped".
                if(!IsUserSessionFinished())
                {
                    UserSessionStatus = "stopped";
                    await SaveSessionStatus();
                }
            }
        }

        public async Task RespondToMessage(UserMessageModel message)
        {
            if(CompletedSessionLoaded)
            {
                throw new Exception("Cannot respond to finished session");
            }

            try
            {
                string[] selectedOptions = null;
                // With no selection, optionKeys is sent as null; otherwise a null key becomes ""
                // so the array length matches the number of selected options.
                if(message.SelectedOptions != null && message.SelectedOptions.Count > 0)
                {   
                    List<string> responseOptionKeys = new List<string>(message.SelectedOptions.Count);
                    foreach(var option in message.SelectedOptions)
                    {
                        responseOptionKeys.Add(option.key ?? "");
                    }
                    selectedOptions = responseOptionKeys.ToArray();
                } 

                var response = await MainApiClient.RespondToChatSessionMessage(UserSession.Id, userMessageId: message.Id, optionKeys: selectedOptions, responseValue: message.ResponseValue);

                // Example: three returned messages whose last has NeedsResponse false are added,
                // then HasMoreMessages is reset to false and the state becomes Finished. A null or
                // empty list goes straight to Finished without adding anything.
                HasMoreMessages = response.Messages != null && response.Messages.Count > 0;
                var sessionFinished = false;

                if (HasMoreMessages)
                {
                    AddMessages(response.Messages);

                    // Determine if session has ended by checking if next last message in response doesn't require a response
                    var lastMessage = response.Messages[response.Messages.Count - 1];
                    sessionFinished = !lastMessage.NeedsResponse;
                }

                // We are finished if there are no more messages or if the last message didn't call for a response
                if (!HasMoreMessages || sessionFinished)
                {
                    HasMoreMessages = false;
                    UpdateState(ChatSessionControllerState.Finished);
                }
            }
            catch (ApiClientException error)
            {
                throw error;
            }
        }

        public async Task ResetChatSession(string lastMessageId)
        {
            // If the API call throws, the lines below never run, so the local list stays
            // unchanged.
            var response = await MainApiClient.ResetChatSession(UserSession.Id, lastMessageId);

            RemoveNewerMessagesIncluding(lastMessageId);

            if(response.Message != null)
            {
                // The replacement message is added with useDelay false.
                AddMessages(new List<UserMessageModel>{response.Message}, false);
            }
        }

        void RemoveNewerMessagesIncluding(string messageId)
        {
            // Removes the message with the given id and everything after it. Example: five
            // messages with the id at index 2 remove indices 2 to 4, which are passed to
            // MessagesRemoved.
            var selectedMessage = Messages.FirstOrDefault(message => message.Id == messageId);
            var index = Messages.IndexOf(selectedMessage);
            var messagesRemoved = Messages.GetRange(index, Messages.Count - index);
            Messages.RemoveRange(index, Messages.Count - index);

            MessagesRemoved?.Invoke(messagesRemoved);
        }

        async Task SaveSessionStatus()
        {
            if(!CompletedSessionLoaded)
            {
                try
                {
                    // The local model is replaced only when the server returns one; an
                    // ApiClientException is swallowed so Stop still completes.
                    var response = await MainApiClient.PutChatSessionStatus(UserSession.Id, UserSessionStatus);
                    UserSession = response.UserSession ?? UserSession;
                }
                catch(ApiClientException)
                {
                    // Could not save status = ignore
                }
            }
        }
    }
}
