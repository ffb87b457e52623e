/*
 * Creates or resumes chat treatment sessions through MainApiClient and wraps each response in a
 * ChatSessionController preloaded with its messages. Every state change of a controller is sent to
 * tracking. When a session finishes, the schedule is reloaded so that items added by the session
 * can appear.
 */
using ElraVo.Api;
using ElraVo.Models;
using ElraVo.SessionControllers;
using Microsoft.AppCenter.Analytics;
using System;
using System.Threading.Tasks;
using ElraVo.Api.V2;
using Xamarin.Essentials;

namespace ElraVo.Managers
{
    public class ChatSessionManager
    {
        public SegmentManager SegmentManager { get; private set; }
        public ScheduleManager ScheduleManager { get; private set; }
        private readonly MainApiClient mainApiClient;
        private readonly string language;
        
        public ChatSessionManager(MainApiClient apiClient, ScheduleManager scheduleManager,SegmentManager segmentManager, string language)
        {
            this.mainApiClient = apiClient;
            this.language = language;
            this.SegmentManager = segmentManager;
            this.ScheduleManager = scheduleManager;
        }

        /// <summary>
        /// Throws ArgumentException when the response lacks a user session or messages. Both
        /// CreateSession and ResumeSession pass their API result through here.
        /// </summary>
        private ChatSessionController InitCurrentSession(TreatmentSessionResponseModel sessionResponse)
        {
            if (sessionResponse.UserSession == null || sessionResponse.Messages == null)
            {
                throw new ArgumentException("Invalid parameter sessionResponse in ChatSessionManager.InitCurrentSession()");
            }

            var chatSessionController = new ChatSessionController(sessionResponse.UserSession, this.mainApiClient);
            chatSessionController.AddMessages(sessionResponse.Messages, true);
            // The handler is attached after the initial messages are added, so loading those
            // messages is not tracked as a state change.
            chatSessionController.StateChanged += async state =>
            {
                // Both reload callbacks are empty, so this handler ignores the reloaded schedule.
                if (state == ChatSessionControllerState.Finished)
                {
                    // Request the schedule on a background thread to update potential new items from session
                    await ScheduleManager.Cacher.LoadResponse((cachedSchedule) => { }, 
                        (loadedSchedule, isUpdated) => { });
                }

                // Runs for every state, including Finished after the reload. When the session is
                // null, the key and index are sent as null.
                this.SegmentManager.TrackSessionStatusChanged(chatSessionController.UserSession.Session?.Key, state.ToString(), chatSessionController.UserSession.Session?.Index);
            };

            return chatSessionController;
        }

        /// <summary>
        /// Returns the API's answer for the given session id unchanged.
        /// </summary>
        public async Task<string> GetResumableSession(string sessionId)
        {
            return await this.mainApiClient.GetResumableChatSession(sessionId);
        }

        public async Task<ChatSessionController> ResumeSession(string userSessionId, string timezoneName)
        {
            TreatmentSessionResponseModel sessionResponse = await this.mainApiClient.GetChatSession(userSessionId, timezoneName);
            return this.InitCurrentSession(sessionResponse);
        }

        /// <summary>
        /// Uses the language given at construction, not the device's current language.
        /// </summary>
        public async Task<ChatSessionController> CreateSession(string timezoneName, string sessionId)
        {
            TreatmentSessionResponseModel sessionResponse = await this.mainApiClient.CreateTreatmentSession(timezoneName, lang: language, sessionId: sessionId);
            return this.InitCurrentSession(sessionResponse);
        }
    }
}
