// PopupsManager's queue on the program overview: nothing before all three checks, invitations first, the next popup when one closes, the unlock popup once; the sub-page stack the overview roots.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElraVo.Managers;
using ElraVo.Models;
using ElraVo.SubPages;
using ElraVo.Views;
using Xunit;
using static ElraVo.Tests.TestHost;

namespace ElraVo.Tests
{
	/// <summary>
	/// Sharing the Rules collection keeps these tests from running in parallel with the schedule
	/// tests, which also log in and out through the same UserManager.
	/// </summary>
	[Collection("Rules")]
	public class ProgramTests
	{
		/// <summary>
		/// Read through App.AppManager on each use, so it is always the running app's manager,
		/// which exists only after Start has finished.
		/// </summary>
		static UserManager Users => App.AppManager.UserManager;

		/// <summary>The checks as the program overview (its loaded program, then the unlock) and MainPage (the clinics) make them; the popups come to the list.</summary>
		static async Task<PopupsManager> Check(List<PopupType> shown)
		{
			// A new manager on each call starts with an empty queue, yet the last test's second
			// Check still shows nothing, so the record that the unlock popup was shown lies
			// outside this instance.
			var popups = new PopupsManager(Users);
			// Subscribed before any check runs, so no popup raised during the checks is missed.
			popups.NewPopup += shown.Add;
			await OnMain(async () => {
				// The cacher hands the loaded program to the callback, which passes its alert
				// items on; the load is awaited so the unlock check comes after it.
				await Users.UserTreatmentProgramCacher.LoadResponse((program, updated) => popups.CheckForAlertItems(program.AlertItems));
				await popups.CheckForStimulationEnabled();
				await popups.CheckForClinicInvitations();
			});
			return popups;
		}

		/// <summary>
		/// An empty subclass gives the container pages with no content of their own to stack.
		/// </summary>
		class BlankSubPage : BaseSubPage
		{
		}

		[Fact]
		public async Task DismissAllSubPages_GoesBackToTheFirstPage()
		{
			// false keeps the current data folder, since the test uses no account data.
			await Start(false);
			var container = new SubPageContainer();
			var pages = new[] { new BlankSubPage(), new BlankSubPage(), new BlankSubPage() };

			await OnMain(async () => {
				foreach (var page in pages)
					await container.PresentSubPage(page, SubPageTransition.None);
				// After three presents the first page stays as the root: it is current again and
				// the only sub-page child left.
				await container.DismissAllSubPages(SubPageTransition.None);
			});

			Assert.Same(pages[0], container.CurrentSubPage);
			Assert.Single(container.Children.OfType<BaseSubPage>());
		}

		[Fact]
		public async Task Popups_WaitForAllChecks_ShowTheInvitationFirst_ThenTheNextWhenItCloses()
		{
			await Start();
			await OnMain(async () => {
				Users.LogoutUser();
				Assert.Equal(LoginUserResult.Success, await Users.LoginUser("demo@example.com", "Blue-Harbor-42"));
			});
			// An event eight days back, in round-trip "o" format, is what makes
			// StimulationResetAvailable the second popup the test expects.
			var longAgo = DateTime.UtcNow.AddDays(-8).ToString("o");
			await App.AppManager.MainApiClient.PutEvents(new List<EventModel> {
				new EventModel { event_id = Guid.NewGuid().ToString(), type = "stimulation", date_logged = longAgo, value = 1500 },
			});
			var shown = new List<PopupType>();

			var popups = await Check(shown);
			await Until(() => shown.Count == 1, 5);
			Assert.Equal(PopupType.ClinicInvitation, shown[0]);
			Assert.Equal("clinic-1", popups.ClinicModel.Clinic.Id);

			// Marking the invitation as presented and then as closed frees the queue, so the next
			// popup is raised.
			popups.IsPopupPresenting(true, PopupType.ClinicInvitation);
			popups.IsPopupPresenting(false, PopupType.ClinicInvitation);
			await Until(() => shown.Count == 2, 5);
			Assert.Equal(PopupType.StimulationResetAvailable, shown[1]);
		}

		[Fact]
		public async Task StimulationEnabled_ComesOnceTheMandatorySessionIsDone_AndOnlyOnce()
		{
			var chat = await ChatTests.NewChat();
			await ChatTests.Answer(chat, null, "yes");
			await ChatTests.Answer(chat, null, "sleep");
			await ChatTests.Answer(chat, new FreeTextResponseValueModel { FreeText = "Fine" });
			await ChatTests.Answer(chat, null, "sun");
			await ChatTests.Answer(chat, new DatetimeResponseValueModel { Datetime = DateTimeOffset.Now.AddDays(1) });
			// The last answer takes the first option of the newest message, whatever its key is.
			await ChatTests.Answer(chat, null, chat.Messages[^1].Options[0].key);
			var shown = new List<PopupType>();

			var popups = await Check(shown);
			await Until(() => shown.Count == 1, 5);
			Assert.Equal(PopupType.StimulationEnabled, shown[0]);
			popups.IsPopupPresenting(true, PopupType.StimulationEnabled);
			popups.IsPopupPresenting(false, PopupType.StimulationEnabled);

			// A second round of checks on a new manager, with a second's wait, must not raise the
			// unlock popup again.
			await Check(shown);
			await Task.Delay(1000);
			Assert.Single(shown);
		}
	}
}
