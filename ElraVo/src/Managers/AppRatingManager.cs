/*
 * Asks the user to rate the app through the store review plugin at most once every 90 days. Each
 * request is tracked together with the previous ask time, and the new time is saved to the user
 * settings.
 */
using ElraVo.Api;
using System;
using System.Threading.Tasks;
using Plugin.StoreReview;

namespace ElraVo.Managers
{
	public class AppRatingManager
	{
		private readonly UserManager userManager;
		private readonly SegmentManager segmentManager;

		public AppRatingManager(UserManager userManager, SegmentManager segmentManager)
		{
			this.userManager = userManager;
			this.segmentManager = segmentManager;
		}

		public async Task AttemptAskToRate()
		{
			if (!HasRatedRecently())
			{
				await AskToRateApp();
			}
		}

		/// <summary>
		/// True when fewer than 90 days have passed since the last ask; for example, an ask 30 days
		/// ago skips the prompt.
		/// </summary>
		private bool HasRatedRecently()
		{
			var minAskRatingDays = new TimeSpan(days: 90, hours: 0, minutes: 0, seconds: 0);
			var lastTimeAskedToRate = userManager.CurrentUserSettings.LastTimeAskedToRate;
			return (DateTimeOffset.Now - lastTimeAskedToRate) < minAskRatingDays;
		}

		private async Task AskToRateApp()
		{
			await CrossStoreReview.Current.RequestReview(false);
			// The previous timestamp is tracked before it is overwritten below.
			segmentManager.TrackAskToRate(userManager.CurrentUserSettings.LastTimeAskedToRate);
			userManager.CurrentUserSettings.LastTimeAskedToRate = DateTimeOffset.Now;
			userManager.SaveUserSettings();
		}

	}
}
