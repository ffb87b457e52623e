// The user's progress records: the activity chart database (one entry per user and day) and the MADRS severity bands.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElraVo.Database;
using ElraVo.Models;
using Xunit;
using static ElraVo.Tests.TestHost;
using Severity = ElraVo.Models.MadrsResultModel.MadrsSeverity;

namespace ElraVo.Tests
{
	[Collection("Rules")]
	public class ProgressTests
	{
		[Fact]
		public async Task ActivityChartsDatabase_KeepsOneEntryPerUserAndDay()
		{
			// NewUser sets a current user, and the database is keyed by that user's id, so a fresh
			// user starts with no stored database.
			await NewUser();
			var userId = App.AppManager.UserManager.CurrentUser.Id;
			var database = new ActivityChartsDatabase(userId);
			Assert.False(database.DatabaseExists());
			// Reading a day that was never added throws KeyNotFoundException instead of returning
			// null.
			Assert.Throws<KeyNotFoundException>(() => database.GetActivityChartDay(DateTime.Today));

			var day = ActivityChartDayModel.CreateInstance(DateTime.Today);
			day.DayActivities[9].MasteryScore = 4;
			day.DayActivities[9].EntryText = "Walk";
			await OnMain(() => {
				database.AddActivityChartDay(day);
				return database.Save();
			});

			Assert.True(database.DatabaseExists());
			// A new instance reading at 15:00 today still finds the entry, so lookups match the
			// day and not the time of day.
			var read = new ActivityChartsDatabase(userId).GetActivityChartDay(DateTime.Today.AddHours(15));
			Assert.Equal(24, read.DayActivities.Count);
			Assert.Equal(4, read.DayActivities[9].MasteryScore);
			Assert.Equal("Walk", read.DayActivities[9].EntryText);
			// Another user id sees none of this user's days.
			Assert.Throws<KeyNotFoundException>(() => new ActivityChartsDatabase("someone-else").GetActivityChartDay(DateTime.Today));
		}

		[Fact]
		public void Madrs_SeverityBandsAndTheSuicidalRiskItem()
		{
			Severity Band(int total) => new MadrsResultModel { TotalScore = total }.Severity;
			bool Risk(int? lastItem) => new MadrsResultModel { Scores = new int?[] { 6, 6, 6, 6, 6, 6, 6, 6, lastItem } }.HasSuicidalRisk;

			// Totals of 12 are minimal, 13 and 19 mild, 20 and 34 moderate, 35 severe, so the band
			// edges fall at 13, 20 and 35.
			Assert.Equal(new[] { Severity.Minimal, Severity.Mild, Severity.Mild, Severity.Moderate, Severity.Moderate, Severity.Severe },
				new[] { Band(12), Band(13), Band(19), Band(20), Band(34), Band(35) });
			// With the first eight scores at 6, only the ninth decides: 4 is a risk, while 3 or no
			// answer is not.
			Assert.True(Risk(4));
			Assert.False(Risk(3));
			Assert.False(Risk(null));
		}
	}
}
