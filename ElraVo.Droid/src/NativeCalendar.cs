/*
 * Looks up the primary calendar's id through the Android calendar content provider.
 * DefaultCalendarId runs the query on each read. An empty string means there was no resolver, no
 * result or no primary calendar.
 */
using System;
using Android.Content;
using Android.Database;
using ElraVo;

[assembly: Xamarin.Forms.Dependency(typeof(ElraVo.Droid.NativeCalendar))]
namespace ElraVo.Droid
{
    public class NativeCalendar : INativeCalendar
    {
        public string DefaultCalendarId {
            get {
                return GetPrimaryCalendarId();
            }
        }

        // https://developer.android.com/reference/android/provider/CalendarContract.Calendars
        private string GetPrimaryCalendarId()
        {
            ContentResolver cr = Android.App.Application.Context.ContentResolver;
            var uri = Android.Provider.CalendarContract.Calendars.ContentUri;

            if(cr == null || uri == null)
            {
                return "";
            }

            // Projection array. Creating indices for this array instead of doing
            // dynamic lookups improves performance.
            String[] EVENT_PROJECTION = new String[] { "_id", "isPrimary" };

            // The indices for the projection array.
            const int PROJECTION_ID_INDEX = 0;

            // The query has no selection or sort order, so every calendar row the provider exposes
            // is scanned in the provider's order.
            ICursor result = cr.Query(uri, EVENT_PROJECTION, null, null, null);
            
            if(result != null && result.MoveToFirst())
            {
                do
                {
                    long id = result.GetLong(PROJECTION_ID_INDEX);
                    // Column 1 of the projection is isPrimary, read as text.
                    string isPrimary = result.GetString(1);

                    if(isPrimary != null && isPrimary.Equals("1"))
                    {
                        // The first row marked "1" wins, and later primary rows are not checked.
                        return id.ToString();
                    }

                } while (result.MoveToNext());

                return "";
            }

            return "";
        }
    }
}
