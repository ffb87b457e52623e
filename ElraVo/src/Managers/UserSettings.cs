/*
 * Holds one user's preferences and one-time prompt flags with their defaults, plus a backup slot
 * for a stimulation event that has not yet reached the event queue.
 */
using System;
using ElraVo.Models;

namespace ElraVo.Managers
{
    public class UserSettings
    {
        public float TextTimeoutMultiplier { get; set; } = 1.0f;

        public bool HasSeenPrepareHeadsetInstructions { get; set; } = false;

        public int LastNumCompletedSessionsWhenRequestingReview { get; set; } = 0;

        public bool HasShownStimulationUnlockedDialog { get; set; } = false;

        public bool HasHeadset { get; set; } = false;

        public bool HasAskedAboutCalendar { get; set; } = false;

        public bool AddScheduledItemsToCalendar { get; set; } = false;

        public bool StimulationReminderDefault { get; set; } = true;

        public bool HasAskedAboutStimulationNotifications { get; set; } = false;

        public bool HasAskedAboutReminderNotifications { get; set; } = false;

        public bool HasAskedAboutClinicNotifications { get; set; } = false;

        public DateTimeOffset LastStimulationDateTime { get; set; }

        /// <summary>
        /// MinValue marks that the user has never been asked to rate.
        /// </summary>
        public DateTimeOffset LastTimeAskedToRate { get; set; } = DateTimeOffset.MinValue;

        public double StimulatedSecondsToday { get; set; }

        /// <summary>
        /// When not null, HandleUnsavedStimulation appends this event to the queue; it and
        /// StoreStimulationEvent then set it back to null and save.
        /// </summary>
        public EventModel CurrentStimulationEventBackup { get; set; } = null;
    }
}
