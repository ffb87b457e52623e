/*
 * Records stimulation, tingle and firmware-update events in one cached list and uploads that list
 * through the API client. Headset events drive it. Resistance and current samples are collected
 * while stimulating. The first ramp-down or stop of a run reports tracking, appends an event to
 * the cache and starts a sync. A stimulation start syncs and re-arms that one-shot step. Sync runs
 * on a background task guarded by a flag and removes only the uploaded event ids, so events queued
 * meanwhile survive. Login and logout also trigger a sync.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Akavache;
using ElraVo.Api;
using ElraVo.Api.V2;
using ElraVo.Headset;
using ElraVo.Models;
using ElraVo.Utils;
using Xamarin.Forms;

namespace ElraVo.Managers
{
    public class StimulationEventsManager
    {
        /// <summary>
        /// Every queued event of every kind is stored under this one key, whichever user is logged
        /// in.
        /// </summary>
        private const string EVENT_LOG_CACHE_UNSYNCED_KEY = "event-log-unsynced";

        private readonly MainApiClient mainApiClient;
        private readonly IBlobCache cache;

        private readonly UserManager userManager;
        private readonly SegmentManager trackingManager;

        private readonly BaseHeadset headset;

        /// <summary>
        /// Set before the background upload starts and cleared at its end, so calls made while an
        /// upload is running return at once instead of sending the queue twice.
        /// </summary>
        private bool isSyncing;

        /// <summary>
        /// One-shot guard so ramp-down and stop, which can both fire for the same run, store only
        /// one event; Headset_StimulationStarted clears it.
        /// </summary>
        private bool hasStoredStimulationEvent;

        /// <summary>
        /// Samples for the current run; StoreStimulationEvent swaps in new lists rather than
        /// clearing them, because the event already built still references these ones.
        /// </summary>
        private List<int> resistances = new List<int>();
        private List<short> currents = new List<short>();

        public StimulationEventsManager(MainApiClient mainApiClient, UserManager userManager, SegmentManager trackingManager, BaseHeadset headset)
        {
            this.cache = BlobCache.LocalMachine;
            this.trackingManager = trackingManager;

            this.mainApiClient = mainApiClient;

            this.userManager = userManager;
            userManager.UserLogin += UserManager_UserLogIn;
            userManager.UserLogOut += UserManager_UserLogOut;

            this.headset = headset;
            headset.ResistanceChanged += Headset_ResistanceChanged;
            headset.CurrentChanged += Headset_CurrentChanged;
            headset.StimulationRampDown += Headset_StimulationRampDown;
            headset.StimulationStarted += Headset_StimulationStarted;
            headset.StimulationStopped += Headset_StimulationStopped;
        }

        private void UserManager_UserLogIn(UserModel userModel)
        {
            SyncEvents();
        }

        private void UserManager_UserLogOut(UserModel userModel)
        {
            SyncEvents();
        }

        private void Headset_ResistanceChanged(int resistance)
        {
            // Samples taken while idle or ramping down are not recorded.
            if (!headset.IsStimulating || headset.IsRampingDown)
            {
                return;
            }
            
            var duration = headset.IsTingling ? headset.GetTingleDuration() : headset.GetStimulationDuration();

            //ignore first sample after delay which contains spurious resistance value
            var minDuration = 5 + resistances.Count * 10;
            // The threshold grows by 10 per stored sample, giving roughly one sample per 10-unit
            // window: with two samples stored, minDuration is 25, so a reading at 20 is dropped
            // and one at 26 is kept.
            if (duration > minDuration)
            {
                resistances.Add(resistance);
            }
        }

        private void Headset_CurrentChanged(short reportedCurrent, short actualCurrent)
        {
            if (!headset.IsStimulating || headset.IsRampingDown)
            {
                return;
            }

            var duration = headset.IsTingling ? headset.GetTingleDuration() : headset.GetStimulationDuration();

            //only save current samples after 5 second delay
            var minDuration = 5 + currents.Count * 10;
            // Uses the same spacing as resistances but counts only currents, so the two lists fill
            // independently.
            if (duration > minDuration)
            {
                currents.Add(actualCurrent);
            }
        }

        private string GetEventLogCacheKey()
        {
            return EVENT_LOG_CACHE_UNSYNCED_KEY;
        }

        /// <summary>
        /// Ignored when nobody is logged in. The flag is set before the await, so a stop event
        /// arriving while storage is in progress returns early instead of storing a duplicate.
        /// </summary>
        private async void Headset_StimulationRampDown()
        {
            if (!userManager.IsLoggedIn)
            {
                return;
            }
            if (hasStoredStimulationEvent)
            {
                return;
            }

            hasStoredStimulationEvent = true;

            var duration = headset.IsTingling ? headset.GetTingleDuration() : headset.GetStimulationDuration();
            TrackStimulationStopped(duration);
            await StoreStimulationEvent(duration);
        }

        private void Headset_StimulationStarted()
        {
            // Sending anything left from earlier runs before this run starts; the flag is then
            // re-armed so this run's ramp-down or stop can store its event.
            SyncEvents();
            hasStoredStimulationEvent = false;
        }

        /// <summary>
        /// Mirrors the ramp-down handler; whichever of the two runs first for a run does the
        /// storing.
        /// </summary>
        private async void Headset_StimulationStopped()
        {
            if (!userManager.IsLoggedIn)
            {
                return;
            }

            if (hasStoredStimulationEvent)
            {
                return;
            }

            hasStoredStimulationEvent = true;

            var duration = headset.IsTingling ? headset.GetTingleDuration() : headset.GetStimulationDuration();
            TrackStimulationStopped(duration);
            await StoreStimulationEvent(duration);
        }

        private void TrackStimulationStopped(float duration)
        {
            // A non-positive duration only adds a debug event; the normal tracking call below
            // still runs with that duration.
            if (duration <= 0f)
            {
                trackingManager.TrackDebugEvent("stimulation-stopwatch-not-started", new Segment.Model.Properties
                {
                    ["StimulationOrTingle"] = headset.IsTingling ? "Tingle" : "Stimulation"
                });
            }
            // Branch order matches GetStimulationEventType: tingle first, then in-clinic session,
            // otherwise regular stimulation.
            if (headset.IsTingling)
            {
                trackingManager.TrackTingle(headset.DeviceSerialNumber, headset.DeviceFirmwareRevision, duration);
            }
            else if (App.AppManager.CurrentStimulationSession?.IsInClinicSession ?? false)
            {
                trackingManager.TrackStimulationInClinic(headset.DeviceSerialNumber, headset.DeviceFirmwareRevision, duration, headset.StimulationModeString);
            }
            else
            {
                trackingManager.TrackStimulation(headset.DeviceSerialNumber, headset.DeviceFirmwareRevision, duration, headset.StimulationModeString);

                trackingManager.TrackDebugEvent("legacy-stimulation-timer", new Segment.Model.Properties
                {
                    ["LegacySecondsLeft"] = App.AppManager.CurrentStimulationSession?.LegacySecondsLeft,
                    ["SecondsLeft"] = App.AppManager.CurrentStimulationSession?.SecondsLeft
                });
            }
        }

        /// <summary>
        /// Read-modify-write of the cached list, where a missing key starts an empty list. Once the
        /// event is queued, the settings backup is cleared and saved so HandleUnsavedStimulation
        /// will not add it a second time. New sample lists are started only after the event has
        /// been stored.
        /// </summary>
        private async Task StoreStimulationEvent(float duration)
        {
            var cacheKey = GetEventLogCacheKey();

            var stimulationEvent = CreateStimulationEvent(duration);

            List<EventModel> events;
            try
            {
                events = await cache.GetObject<List<EventModel>>(cacheKey);
            }
            catch (KeyNotFoundException)
            {
                events = new List<EventModel>();
            }

            events.Add(stimulationEvent);

            await cache.InsertObject(cacheKey, events);

            this.userManager.CurrentUserSettings.CurrentStimulationEventBackup = null;
            this.userManager.SaveUserSettings();

            SyncEvents();

            resistances = new List<int>();
            currents = new List<short>();
        }

        /// <summary>
        /// The event's value is the duration, and its data captures the current sample lists by
        /// reference.
        /// </summary>
        public EventModel CreateStimulationEvent(float duration)
        {
            return new EventModel
            {
                event_id = Guid.NewGuid().ToString(),
                device = headset.DeviceSerialNumber,
                value = duration,
                type = GetStimulationEventType(),
                user = this.userManager.CurrentUser?.Id,
                date_logged = DateTime.UtcNow.ToIsoDateTimeString(),

                data =    new
                {
                    mode = this.headset.StimulationModeString,
                    firmware_version = this.headset.DeviceFirmwareRevision,
                    headset_resistances = resistances,
                    headset_currents = currents
                } 
            };
        }

        private string GetStimulationEventType()
        {
            if (headset.IsTingling)
            {
                return "tingle";
            }
            else if (App.AppManager.CurrentStimulationSession?.IsInClinicSession ?? false)
            {
                return "stimulation-in-clinic";
            }
            else
            {
                return "stimulation";
            }
        }

        /// <summary>
        /// Uses the same append-then-sync path as stimulation events but leaves the sample lists
        /// and the settings backup untouched.
        /// </summary>
        public async Task StoreFirmwareUpdatedEvent(string fromRevision, string toRevision)
        {
            var cacheKey = GetEventLogCacheKey();

            var firmwareUpdatedEvent = CreateFirmwareUpdateEvent(fromRevision, toRevision);

            List<EventModel> events;
            try
            {
                events = await cache.GetObject<List<EventModel>>(cacheKey);
            }
            catch (KeyNotFoundException)
            {
                events = new List<EventModel>();
            }

            events?.Add(firmwareUpdatedEvent);

            await cache.InsertObject(cacheKey, events);
            
            SyncEvents();
        }

        private EventModel CreateFirmwareUpdateEvent(string fromRevision, string toRevision)
        {
            return new EventModel
            {
                event_id = Guid.NewGuid().ToString(),
                device = headset.DeviceSerialNumber,
                type = "device-firmware-updated",
                user = this.userManager.CurrentUser?.Id,
                date_logged = DateTime.UtcNow.ToIsoDateTimeString(),

                data =    new
                {
                    from_version = fromRevision,
                    to_version = toRevision
                }
            };
        }
        /// <summary>
        /// Returns immediately and does its work on the thread pool, so callers cannot await or
        /// observe the upload; a call made during an upload is dropped, not queued.
        /// </summary>
        public void SyncEvents()
        {
            if (isSyncing)
            {
                return;
            }
            
            isSyncing = true;
            Task.Run(async () =>
            {
                var cacheKey = GetEventLogCacheKey();

                var events = await GetQueuedEvents(cacheKey);

                if (events != null)
                {
                    try
                    {
                        // Sends every queued event in one call; sent events are removed from the
                        // cache only after it succeeds.
                        await mainApiClient.PutEvents(events);

                        // Events added between the read above and this point stay queued for the
                        // next upload.
                        var remaining = await GetQueuedEvents(cacheKey);
                        // The queue is re-read here rather than cleared. If A and B were sent and
                        // C arrived during the upload, remaining becomes just C, which is written
                        // back.
                        remaining?.RemoveAll(e => events.Exists(s => s.event_id == e.event_id));

                        // When nothing is left the key is removed, so the next GetQueuedEvents
                        // returns null and that sync skips the upload.
                        if (remaining == null || remaining.Count == 0)
                        {
                            await cache.Invalidate(cacheKey);
                        }
                        else
                        {
                            await cache.InsertObject(cacheKey, remaining);
                        }
                    }
                    catch (Api.ApiClientException)
                    {
                    }
                }

                // After an API client failure the cache has not been changed, so every event is
                // retried on the next sync.
                isSyncing = false;
            });
        }

        /// <summary>
        /// The queued events, or null when nothing is queued.
        /// </summary>
        private async Task<List<EventModel>> GetQueuedEvents(string cacheKey)
        {
            try
            {
                return await cache.GetObject<List<EventModel>>(cacheKey);
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Moves a settings-held stimulation event into the queue and clears it from settings; it
        /// does not start a sync itself, so the event is sent on the next one.
        /// </summary>
        public async Task HandleUnsavedStimulation()
        {
            if (userManager.CurrentUserSettings.CurrentStimulationEventBackup != null)
            {
                var cacheKey = GetEventLogCacheKey();

                List<EventModel> events;
                try
                {
                    events = await cache.GetObject<List<EventModel>>(cacheKey);
                }
                catch (KeyNotFoundException)
                {
                    events = new List<EventModel>();
                }

                events.Add(userManager.CurrentUserSettings.CurrentStimulationEventBackup);

                await cache.InsertObject(cacheKey, events);

                this.userManager.CurrentUserSettings.CurrentStimulationEventBackup = null;
                this.userManager.SaveUserSettings();
            }
        }
    }
}
