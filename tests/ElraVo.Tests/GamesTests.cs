// NBackGame's own calls (no page uses them): the level that follows a round, the judging of answers, and the round's end kept as progress.
using System;
using System.Threading.Tasks;
using ElraVo.Games;
using ElraVo.Models;
using Xunit;
using static ElraVo.Tests.TestHost;

namespace ElraVo.Tests
{
	/// <summary>
	/// Runs in the Rules collection, so xUnit runs these tests one at a time, never in parallel
	/// with other Rules tests.
	/// </summary>
	[Collection("Rules")]
	public class GamesTests
	{
		/// <summary>
		/// Starts the test host before building the game and gives it a user with a fresh random
		/// id, so the one result that LoadResults returns later can only come from that test's
		/// round.
		/// </summary>
		static async Task<NBackGame> NewGame()
		{
			await Start();
			return new NBackGame(new UserModel { Id = Guid.NewGuid().ToString("N") });
		}

		/// <summary>
		/// Starts a round from the previous result and pauses it at once, then returns the index of
		/// the level that round chose.
		/// </summary>
		static async Task<int> NextLevel(NBackGame game, NBackGameRoundResultModel previous)
		{
			await game.StartRound(previous);
			game.Pause();
			return game.CurrentLevel.LevelIndex;
		}

		[Fact]
		public async Task StartRound_AdvancesAfterACompletedLevelOnly()
		{
			var game = await NewGame();
			// Covers four cases: no previous result starts at level 0; a completed level 3 moves
			// to 4 and keeps round number 7; an uncompleted level 3 stays at 3; a completed last
			// level stays at the last index instead of going past the Levels table.
			var last = NBackGame.Levels.Length - 1;

			Assert.Equal(0, await NextLevel(game, null));
			Assert.Equal(4, await NextLevel(game, new NBackGameRoundResultModel { LevelIndex = 3, LevelCompleted = true, RoundNumber = 7 }));
			Assert.Equal(7, game.CurrentRoundResult.RoundNumber);
			Assert.Equal(3, await NextLevel(game, new NBackGameRoundResultModel { LevelIndex = 3 }));
			Assert.Equal(last, await NextLevel(game, new NBackGameRoundResultModel { LevelIndex = last, LevelCompleted = true }));
		}

		[Fact]
		public async Task SelectIsSame_JudgesOnlyOnceNPlusOneSymbolsWereShown()
		{
			var game = await NewGame();
			game.StartRound(0, 1);
			game.Pause();

			var first = game.GetNextSymbol();
			// With only one symbol shown there is nothing to compare, so both answers are judged
			// wrong whatever they say.
			Assert.False(game.SelectIsSame(true));
			Assert.False(game.SelectIsSame(false));
			var second = game.GetNextSymbol();
			Assert.True(game.SelectIsSame(second == first));
			var third = game.GetNextSymbol();
			// The third answer is the opposite of the truth on purpose, so only the second answer
			// counts as correct, while all three shown symbols count as presented.
			Assert.False(game.SelectIsSame(third != second));

			Assert.Equal(1, game.CurrentRoundResult.NumCorrect);
			Assert.Equal(3, game.CurrentRoundResult.NumPresented);
		}

		[Fact]
		public async Task RoundEnd_CompletesTheLevelAndKeepsTheResult()
		{
			var game = await NewGame();
			NBackGameRoundResultModel finished = null;
			game.RoundFinished += result => finished = result;

			// MinNumCorrect is 5, and the loop gives five truthful answers, each comparing a
			// symbol with the one before it.
			game.StartRound(new NBackGameLevel { LevelIndex = 3, GameTime = 2, MinNumCorrect = 5 }, 1);
			var previous = game.GetNextSymbol();
			for (var i = 0; i < 5; i++) {
				var next = game.GetNextSymbol();
				game.SelectIsSame(next == previous);
				previous = next;
			}
			// The round ends on its own after its game time; the test only waits for the
			// RoundFinished event.
			await Until(() => finished != null, 5);

			Assert.True(finished.LevelCompleted);
			Assert.Single(await game.LoadResults());
			// A new game for the same user, with no previous result, starts at level 4, so the
			// finished round was stored and is read back as progress.
			Assert.Equal(4, await NextLevel(new NBackGame(game.User), null));
		}
	}
}
