/*
 * Keeps the user's stimulation schedule cached and tells listeners when a fresh copy arrives. The
 * cacher fetches through GetSchedule. Saving the next stimulation sends it to the server and then
 * reloads the cache, which raises ScheduleUpdated when the reload counts as updated.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Api;
using ElraVo.Api.V2;
using ElraVo.Models;
using Xamarin.Forms;

namespace ElraVo.Managers
{
    public class ScheduleManager
    {
        private const string CacheKeySuffix = "schedule";

        private MainApiClient mainApiClient;
        private string language;

        public ResponseCacher<ScheduleResponseModel> Cacher { get; private set; }
        public event ScheduleUpdatedEventHandler ScheduleUpdated;

        public delegate void ScheduleUpdatedEventHandler(ScheduleResponseModel schedule);

        public ScheduleManager(AppManager appManager, MainApiClient mainApiClient, UserManager userManager, string language)
        {
            this.mainApiClient = mainApiClient;
            this.language = language;

            Cacher = new ResponseCacher<ScheduleResponseModel>(userManager, appManager, CacheKeySuffix, async () => await mainApiClient.GetSchedule());
            Cacher.ResponseLoaded += Cacher_ResponseLoaded;
        }

        private void Cacher_ResponseLoaded(ScheduleResponseModel response, bool? isUpdated)
        {
            // Only an explicit false is suppressed; a null isUpdated still raises ScheduleUpdated.
            if (isUpdated == false)
            {
                return;
            }

            ScheduleUpdated?.Invoke(response);
        }

        /// <summary>
        /// Any exception from the put or from the reload is written to the console and gives false,
        /// so a save that reached the server but failed to reload still returns false.
        /// </summary>
        public async Task<bool> SaveNextStimulationScheduleItem(DateTimeOffset datetime, bool remind)
        {
            try
            {
                // Sends the language given to the constructor and the display name of the local
                // time zone along with the chosen time.
                await mainApiClient.PutNextStimulation(datetime, language, TimeZoneInfo.Local.DisplayName, remind);
                await Cacher.LoadResponse();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }

            return true;
        }
    }
}
