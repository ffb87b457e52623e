/*
 * A bindable row of the activity chart. It copies a model's time, text and two scores into fields
 * and raises PropertyChanged through SetProperty when the selection, the text or a score changes.
 * ToModel turns the row back into a new model for saving.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ElraVo.Models;

namespace ElraVo.ViewModels
{
    /// <summary>
    /// One hour row of the activity chart: what was done, and the depression and mastery scores
    /// (0-10) given to it.
    /// </summary>
    public class ActivityChartEntryViewModel : INotifyPropertyChanged
    {
        private bool isSelected;
        private string entryText;
        private int depressionScore;
        private int masteryScore;

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime DateTime { get; set; }

        /// <summary>
        /// 24-hour time, e.g. 14:00. DateTime raises no change notification, so bindings read this
        /// text as it was when they were made.
        /// </summary>
        public string TimeFormatted => DateTime.ToString("HH:mm");

        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }

        public string EntryText
        {
            get => entryText;
            set => SetProperty(ref entryText, value);
        }

        public int DepressionScore
        {
            get => depressionScore;
            set => SetProperty(ref depressionScore, value);
        }

        public int MasteryScore
        {
            get => masteryScore;
            set => SetProperty(ref masteryScore, value);
        }

        /// <summary>
        /// The fields are written directly, so constructing a row raises no PropertyChanged.
        /// </summary>
        public ActivityChartEntryViewModel(ActivityChartEntryModel model)
        {
            DateTime = model.DateTime;
            entryText = model.EntryText;
            depressionScore = model.DepressionScore;
            masteryScore = model.MasteryScore;
        }

        /// <summary>
        /// A null EntryText becomes an empty string in the model, and the other values are copied
        /// as they are.
        /// </summary>
        public ActivityChartEntryModel ToModel()
        {
            return new ActivityChartEntryModel
            {
                DateTime = DateTime,
                EntryText = EntryText ?? "",
                DepressionScore = DepressionScore,
                MasteryScore = MasteryScore
            };
        }

        /// <summary>
        /// Equals compares the ints and strings by value, so setting a score of 5 over 5 raises
        /// nothing. CallerMemberName fills in the calling property's name.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
