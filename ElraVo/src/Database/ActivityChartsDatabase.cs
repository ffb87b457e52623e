/*
 * Stores one activity chart entry per calendar day per user as a JSON string in the app's
 * Properties dictionary, next to a per-user version marker. Adds only change the in-memory
 * dictionary until Save persists it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElraVo.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace ElraVo.Database
{
    public class ActivityChartsDatabase 
    {
        private readonly string userId;

        public ActivityChartsDatabase(string userId)
        {
            // A null user id becomes empty, so keys then end with a bare trailing dash.
            this.userId = userId ?? "";
        }
        
        public bool DatabaseExists()
        {
            // Only an int equal to DATABASE_VERSION counts; a missing marker or another version
            // means the database is treated as absent.
            return App.Instance.Properties.ContainsKey(GetDatabaseVersionKey()) && 
                   App.Instance.Properties[GetDatabaseVersionKey()] as int? == DATABASE_VERSION;
        }
        
        private void InitDatabase()
        {
            App.Instance.Properties[GetDatabaseVersionKey()] = DATABASE_VERSION;
        }

        public ActivityChartDayModel GetActivityChartDay(DateTime day)
        {
            try
            {
                var key = GetKey(day);
                return JsonConvert.DeserializeObject<ActivityChartDayModel>(App.Instance.Properties[key] as string);
            }
            catch (Exception e)
            {
                // Any failure, such as a missing key, a non-string value or unparseable JSON,
                // surfaces as KeyNotFoundException, so callers catch one type.
                throw new KeyNotFoundException();
            }
        }
        
        public void AddActivityChartDay(ActivityChartDayModel activityChartDayModel)
        {
            // The marker is written on the first add; entries already stored under another version
            // are left as they are.
            if (!DatabaseExists())
                InitDatabase();
            
            var key = GetKey(activityChartDayModel.DateTime);
            var activityChartDayJson = JsonConvert.SerializeObject(activityChartDayModel);
            App.Instance.Properties[key] = activityChartDayJson;
        }

        public async Task Save()
        {
            await App.Instance.SavePropertiesAsync();
        }

        const int DATABASE_VERSION = 2;
        
        private string GetKey(DateTime dateTime)
        {
            // Month and day are zero-padded, so month 3 and day 5 give 03 and 05 and every day key
            // has the same width.
            return $"activity-chart-entry-{dateTime.Year}{dateTime.Month:00}{dateTime.Day:00}-{userId}";
        }

        private string GetDatabaseVersionKey()
        {
            return $"activity-chart-database-version--{userId}";
        }
    }
}
