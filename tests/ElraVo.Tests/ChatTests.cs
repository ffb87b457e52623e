// The chat session controller's message flow against the replacement server's program: answers of each input type, finish, resume, reset and stop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElraVo.Api.V2;
using ElraVo.Models;
using ElraVo.SessionControllers;
using Xunit;
using static ElraVo.Tests.TestHost;

namespace ElraVo.Tests
{
	[Collection("Rules")]
	public class ChatTests
	{
		static Managers.ChatSessionManager Chats => App.AppManager.ChatSessionManager;

		internal static async Task<ChatSessionController> NewChat()
		{
			await NewUser();
			App.AppManager.UserManager.CurrentUserSettings.HasAskedAboutCalendar = true;
			return await OnMain(() => Chats.CreateSession(Timezone, "ses-intro"));
		}

		static string[] Ids(IEnumerable<UserMessageModel> messages) => messages.Select(m => m.Id).ToArray();

		/// <summary>Answers the last message as a person does on its input, and gives the ids of the messages that came.</summary>
		internal static async Task<string[]> Answer(ChatSessionController chat, object value, params string[] keys)
		{
			var message = chat.Messages.Last();
			message.SelectedOptions = keys.Select(key => message.Options.Single(option => option.key == key)).ToList();
			message.ResponseValue = value;
			var count = chat.Messages.Count;
			await OnMain(() => chat.RespondToMessage(message));
			return Ids(chat.Messages.Skip(count));
		}

		[Fact]
		public async Task Answers_OfEveryInputType_BringTheNextMessagesUntilTheSessionFinishes()
		{
			var chat = await NewChat();
			var added = new List<string[]>();
			chat.MessagesAdded += (messages, delay) => added.Add(Ids(messages));
			ScheduleResponseModel reloaded = null;
			App.AppManager.ScheduleManager.ScheduleUpdated += schedule => reloaded = schedule;

			Assert.Equal(ChatSessionControllerState.Started, chat.State);
			Assert.Equal(new[] { "m01", "m02" }, Ids(chat.Messages));
			Assert.Equal(new[] { "m03", "m04" }, await Answer(chat, null, "more"));
			Assert.Equal(new[] { "m05" }, await Answer(chat, null, "sleep", "mood"));
			Assert.Equal(new[] { "m06" }, await Answer(chat, new FreeTextResponseValueModel { FreeText = "Fine" }));
			Assert.Equal(new[] { "m07" }, await Answer(chat, null, "sun"));
			Assert.Equal(new[] { "m08", "m09", "m10" }, await Answer(chat, new DatetimeResponseValueModel { Datetime = DateTimeOffset.Now.AddDays(1) }));
			Assert.True(chat.HasMoreMessages);
			Assert.Equal(new[] { "m11" }, await Answer(chat, null, chat.Messages.Last().Options[0].key));

			Assert.Equal(6, added.Count);
			Assert.False(chat.HasMoreMessages);
			Assert.True(chat.IsFinished());
			await Until(() => reloaded?.ScheduleItems.Count == 1, 5);

			var review = await OnMain(() => Chats.ResumeSession(chat.UserSession.Id, Timezone));
			Assert.True(review.CompletedSessionLoaded);
			Assert.Equal(new[] { "sleep", "mood" }, review.Messages.Single(m => m.Id == "m04").SelectedOptions.Select(o => o.key));
			await Assert.ThrowsAsync<Exception>(() => OnMain(() => review.RespondToMessage(review.Messages.Last())));
		}

		[Fact]
		public async Task Resume_GivesTheRunningSessionWithItsAnswers()
		{
			var chat = await NewChat();
			await Answer(chat, null, "yes");

			var id = await OnMain(() => Chats.GetResumableSession("ses-intro"));
			var resumed = await OnMain(() => Chats.ResumeSession(id, Timezone));

			Assert.Equal(chat.UserSession.Id, id);
			Assert.Equal(ChatSessionControllerState.Started, resumed.State);
			Assert.Equal(new[] { "m01", "m02", "m04" }, Ids(resumed.Messages));
			Assert.Equal("yes", resumed.Messages[1].SelectedOption.key);
		}

		[Fact]
		public async Task Reset_RemovesTheMessageAndWhatFollowedAndAsksItAgain()
		{
			var chat = await NewChat();
			await Answer(chat, null, "more");
			string[] removed = null;
			chat.MessagesRemoved += messages => removed = Ids(messages);

			await OnMain(() => chat.ResetChatSession("m02"));

			Assert.Equal(new[] { "m02", "m03", "m04" }, removed);
			Assert.Equal(new[] { "m01", "m02" }, Ids(chat.Messages));
			Assert.Null(chat.Messages.Last().SelectedOptions);
			Assert.Equal(new[] { "m04" }, await Answer(chat, null, "yes"));
		}

		[Fact]
		public async Task Stop_SavesTheStoppedStatus()
		{
			var chat = await NewChat();

			await OnMain(() => chat.Stop());

			Assert.Equal(ChatSessionControllerState.Stopped, chat.State);
			Assert.Equal("stopped", chat.UserSession.Status);
		}
	}
}
