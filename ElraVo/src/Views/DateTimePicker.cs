/*
 * A Xamarin.Forms view holding a date range, a selected date and a horizontal alignment, where
 * each setter stores its value and then raises a matching event carrying that value. Setting Date
 * converts the offset to local time and stores the plain DateTime in SelectedDate. Events fire on
 * every assignment, even when the value is unchanged.
 */
using System;
using Xamarin.Forms;

namespace ElraVo.Views
{
    public sealed class DateTimePicker : View
    {
        private DateTimeOffset minimumDate;
        private DateTimeOffset maximumDate;
        private LayoutAlignment horizontalAlignment;

        /// <summary>
        /// Assigning this directly raises no event; only the Date setter raises DateChanged.
        /// </summary>
        public DateTime SelectedDate { get; set; }

        public DateTimeOffset MinimumDate
        {
            get => minimumDate;
            set => OnMinimumDateChanged(value);
        }

        public DateTimeOffset MaximumDate
        {
            get => maximumDate;
            set => OnMaximumDateChanged(value);
        }

        /// <summary>
        /// Write-only, so the value can be read back only through SelectedDate, which has no
        /// offset.
        /// </summary>
        public DateTimeOffset Date
        {
            set => OnDateChanged(value);
        }

        public LayoutAlignment HorizontalAlignment
        {
            get => horizontalAlignment;
            set => OnHorizontalAlignmentChanged(value);
        }

        public event EventHandler<DateTimeOffset> MinimumDateChanged;

        public event EventHandler<DateTimeOffset> MaximumDateChanged;

        public event EventHandler<DateTimeOffset> DateChanged;

        public event EventHandler<LayoutAlignment> HorizontalAlignmentChanged;

        private void OnMinimumDateChanged(DateTimeOffset minimumDate)
        {
            this.minimumDate = minimumDate;
            MinimumDateChanged?.Invoke(this, minimumDate);
        }

        private void OnMaximumDateChanged(DateTimeOffset maximumDate)
        {
            this.maximumDate = maximumDate;
            MaximumDateChanged?.Invoke(this, maximumDate);
        }

        private void OnDateChanged(DateTimeOffset date)
        {
            // Input 10:00 at +02:00 becomes local time with the offset dropped; the event still
            // receives the original offset value.
            SelectedDate = date.ToLocalTime().DateTime;
            DateChanged?.Invoke(this, date);
        }

        private void OnHorizontalAlignmentChanged(LayoutAlignment aligment)
        {
            horizontalAlignment = aligment;
            HorizontalAlignmentChanged?.Invoke(this, aligment);
        }
    }
}
