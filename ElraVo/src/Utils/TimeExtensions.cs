using System;
using System.Globalization;
using ElraVo.Localization;

namespace ElraVo.Utils
{
    public static class TimeExtensions
    {
        public static string GetNameOfTheDay(this DateTimeOffset date)
        {
            // Any moment earlier than now, including earlier today or any past day, is labelled
            // Today.
            if (IsDateToday(date) || IsDateInThePast(date))
                return Lang.Today;

            if (IsDateTomorrow(date))
                return Lang.Tomorrow;

            switch (date.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return Lang.Monday;
                case DayOfWeek.Tuesday:
                    return Lang.Tuesday;
                case DayOfWeek.Wednesday:
                    return Lang.Wednesday;
                case DayOfWeek.Thursday:
                    return Lang.Thursday;
                case DayOfWeek.Friday:
                    return Lang.Friday;
                case DayOfWeek.Saturday:
                    return Lang.Saturday;
                case DayOfWeek.Sunday:
                    return Lang.Sunday;
                default:
                    return string.Empty;
            }
        }

        public static string ToFormattedString(this TimeSpan timeSpan)
        {
            // Under one minute shows only seconds, under one hour only whole minutes; longer spans
            // keep total hours, so 26h 5m is not split into days.
            if (timeSpan.TotalMinutes < 1)
                return $"{timeSpan.Seconds}s";
            if (timeSpan.TotalHours < 1)
                return $"{timeSpan.Minutes}m";
            return $"{(int)timeSpan.TotalHours}h {timeSpan.Minutes}m";
        }

        public static string ToIsoDateTimeString(this DateTime datetime)
        {
            // The trailing Z is literal text; the value is not converted to UTC, so a local
            // DateTime is labelled as UTC unchanged.
            return datetime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }

        /// <returns> date.IsDateTomorrow Example:
        /// - If DateTime is today, it will return false.
        /// - If DateTime has passed, it will return false.
        /// - If DateTime is tomorrow, it will return true.
        /// - If DateTime is further into the future, it will return false.</returns>
        static bool IsDateTomorrow(in DateTimeOffset date)
        {
            // Compares the offset's own calendar date with the device's local date, ignoring the
            // difference between the two time zones.
            return date.Date == DateTime.Today.AddDays(1);
        }

        /// <returns> date.IsDateToday Example:
        /// - If DateTime is today, it will return true.
        /// - If DateTime is yesterday, it will return false.
        /// - If DateTime is tomorrow, it will return false.</returns>
        static bool IsDateToday(in DateTimeOffset date)
        {
            return date.Date == DateTime.Today;
        }

        /// <returns> date.IsDateInThePast Example:
        /// - If DateTime is yesterday, it will return true.
        /// - If DateTime is tomorrow, it will return false.</returns>
        static bool IsDateInThePast(in DateTimeOffset date)
        {
            return date < DateTimeOffset.Now;
        }
    }
}
