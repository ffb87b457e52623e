// The chat session controller against the replacement server's program: stop; and the chat set-up that ProgramTests answers through.
using System.Linq;
using System.Threading.Tasks;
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

		/// <summary>Answers the last message as a person does on its input.</summary>
		internal static Task Answer(ChatSessionController chat, object value, params string[] keys)
		{
			var message = chat.Messages.Last();
			message.SelectedOptions = keys.Select(key => message.Options.Single(option => option.key == key)).ToList();
			message.ResponseValue = value;
			return OnMain(() => chat.RespondToMessage(message));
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
