/*
 * Runs timed rounds of an N-back game: the caller pulls symbols with GetNextSymbol and reports
 * each same/different answer with SelectIsSame, while a timer counts TimeLeft down and raises
 * GameTimerTick. When time runs out the round is scored against its level, appended to a per-user
 * result list in Akavache's local cache, and RoundFinished is raised. Level choice reads the last
 * result: a completed level moves on to the next Levels entry, otherwise the same level repeats.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using ElraVo.Utils;

namespace ElraVo.Games
{
    /// <summary>
    /// Defaults cover whatever a Levels entry leaves unset, so level 0 plays 30 seconds with N = 1
    /// and 2 symbols.
    /// </summary>
    public class NBackGameLevel
    {
        public int LevelIndex { get; set; } = 1;
        public int GameTime { get; set; } = 30;
        public int N { get; set; } = 1;
        public int NumSymbols { get; set; } = 2;
        public int MinNumCorrect { get; set; } = 15;
        public float MinProcentage { get; set; } = 0.8f;
    }

    /// <summary>
    /// One round's score and context, stored in the cache under these snake_case JSON names.
    /// </summary>
    public class NBackGameRoundResultModel
    {
        [Newtonsoft.Json.JsonProperty("num_correct")]
        public int NumCorrect { get; set; }
        
        [Newtonsoft.Json.JsonProperty("num_presented")]
        public int NumPresented { get; set; }
        
        [Newtonsoft.Json.JsonProperty("min_num_correct")]
        public int MinNumCorrect { get; set; }
        
        [Newtonsoft.Json.JsonProperty("level")]
        public int LevelIndex { get; set; }
        
        [Newtonsoft.Json.JsonProperty("completed")]
        public bool LevelCompleted { get; set; }
        
        [Newtonsoft.Json.JsonProperty("datetime")]
        public DateTimeOffset Datetime { get; set; }
       
        [Newtonsoft.Json.JsonProperty("round_number")]
        public int RoundNumber { get; set; }
    }
    
    public class NBackGame
    {
        private const string RESULTS_CACHE_KEY = "NBACK_RESULTS_{0}";
        
        private Timer timer;
        /// <summary>
        /// Sliding window of recently issued symbols, holding at most N + 1 so the newest can be
        /// compared with the one N steps earlier.
        /// </summary>
        private readonly Queue<int> symbolHistory;
        /// <summary>
        /// -1 means no symbol issued yet; StartRound resets neither this nor symbolHistory, so both
        /// carry over between rounds.
        /// </summary>
        private int lastSymbol = -1;
        
        public delegate void GameTimerTickEventHandler(int timeLeft);
        public event GameTimerTickEventHandler GameTimerTick;

        public delegate void RoundFinishedEventHandler(NBackGameRoundResultModel result);
        public event RoundFinishedEventHandler RoundFinished;
        
        public int TimeLeft { get; private set; }
        public NBackGameRoundResultModel CurrentRoundResult { get; private set; }
        public NBackGameLevel CurrentLevel { get; private set; }
        public Models.UserModel User { get; private set; }
        
        /// <summary>
        /// 21 levels in order of difficulty; GetGameLevel indexes this array by LevelIndex, so each
        /// LevelIndex must equal its position.
        /// </summary>
        public static NBackGameLevel[] Levels = {
            new NBackGameLevel {LevelIndex = 0, MinNumCorrect = 10}, // Stage 1
            new NBackGameLevel {LevelIndex = 1, MinNumCorrect = 15},
            new NBackGameLevel {LevelIndex = 2, MinNumCorrect = 20},
            new NBackGameLevel {LevelIndex = 3, NumSymbols = 3, MinNumCorrect = 15}, // Stage 2
            new NBackGameLevel {LevelIndex = 4, NumSymbols = 3, MinNumCorrect = 20},
            new NBackGameLevel {LevelIndex = 5, NumSymbols = 4, MinNumCorrect = 20},
            new NBackGameLevel {LevelIndex = 6, NumSymbols = 5, MinNumCorrect = 20},
            new NBackGameLevel {LevelIndex = 7, NumSymbols = 6, MinNumCorrect = 20},
            new NBackGameLevel {LevelIndex = 8, NumSymbols = 6, MinNumCorrect = 25},
            new NBackGameLevel {LevelIndex = 9, N = 2, NumSymbols = 3, MinNumCorrect = 10}, // Stage 3
            new NBackGameLevel {LevelIndex = 10, N = 2, NumSymbols = 4, MinNumCorrect = 12},
            new NBackGameLevel {LevelIndex = 11, N = 2, NumSymbols = 5, MinNumCorrect = 15},
            new NBackGameLevel {LevelIndex = 12, N = 2, NumSymbols = 6, MinNumCorrect = 15},
            new NBackGameLevel {LevelIndex = 13, N = 2, NumSymbols = 6, MinNumCorrect = 20},
            new NBackGameLevel {LevelIndex = 14, N = 3, NumSymbols = 2, MinNumCorrect = 10}, // Stage 4
            new NBackGameLevel {LevelIndex = 15, N = 3, NumSymbols = 3, MinNumCorrect = 10},
            new NBackGameLevel {LevelIndex = 16, N = 3, NumSymbols = 4, MinNumCorrect = 10},
            new NBackGameLevel {LevelIndex = 17, N = 3, NumSymbols = 5, MinNumCorrect = 10},
            new NBackGameLevel {LevelIndex = 18, N = 3, NumSymbols = 6, MinNumCorrect = 10},
            new NBackGameLevel {LevelIndex = 19, N = 4, NumSymbols = 2, MinNumCorrect = 10}, // Stage 5
            new NBackGameLevel {LevelIndex = 20, N = 5, NumSymbols = 2, MinNumCorrect = 10}, // Stage 6
        };
        
        public NBackGame(Models.UserModel user)
        {
            User = user;
            // 2 is only the starting capacity; the queue grows to N + 1 on levels with larger N.
            symbolHistory = new Queue<int>(2);
            timer = new Timer(OnGameTimer, 1000);
        }
        
        public NBackGameLevel GetGameLevel(int levelIndex)
        {
            // Indexes outside 0 to Levels.Length - 1 throw IndexOutOfRangeException.
            return Levels[levelIndex];
        }
        
        public async Task StartRound(NBackGameRoundResultModel previousResult)
        {    
            int nextLevelIndex = 0;
            
            int roundNumber = 1;
            // Without a previous result the most recent stored one is used, and the round number
            // stays 1.
            if (previousResult == null)
            {
                var previousResults = await LoadResults();
                if (previousResults != null && previousResults.Count > 0)
                    previousResult = previousResults[previousResults.Count - 1];
            }
            else
            {
                // The round number is copied, not incremented, from the given result.
                roundNumber = previousResult.RoundNumber;
            }
            
            // Example: completed level 8 gives 9, failed level 8 repeats 8, completed level 20
            // (the last) repeats 20, and no history at all gives 0.
            if (previousResult != null && previousResult.LevelCompleted && previousResult.LevelIndex < Levels.Length - 1)
                nextLevelIndex = previousResult.LevelIndex + 1;
            else if (previousResult != null)
                nextLevelIndex = previousResult.LevelIndex;
            
            StartRound(GetGameLevel(nextLevelIndex), roundNumber);
        }
        
        public void StartRound(int levelIndex, int roundNumber)
        {
            StartRound(GetGameLevel(levelIndex), roundNumber);
        }
        
        public void StartRound(NBackGameLevel level, int roundNumber)
        {
            TimeLeft = level.GameTime;
            CurrentLevel = level;

            // Each round gets a new result with zero counters and its UTC start time.
            CurrentRoundResult = new NBackGameRoundResultModel
            {
                LevelIndex = level.LevelIndex,
                MinNumCorrect = level.MinNumCorrect,
                Datetime = DateTime.UtcNow,
                RoundNumber = roundNumber
            };
            
            timer.Start();
        }
        
        public void Pause()
        {
            timer.Stop();
        }
        
        private async void OnGameTimer(object sender, EventArgs e)
        {
            // Decrementing before the check means a 30-second level reports 29 down to 0 and
            // finishes on the thirtieth tick.
            TimeLeft--;
            
            if (GameTimerTick != null)
                GameTimerTick(TimeLeft);
            
            if (TimeLeft == 0)
                await OnRoundFinished();
        }
        
        /// <summary>
        /// Completion needs at least MinNumCorrect correct answers and a correct share above 0.8 of
        /// presented symbols: on level 1 (minimum 15), 16 of 19 (about 0.84) passes, while 15 of 19
        /// (about 0.79) fails.
        /// </summary>
        private async Task OnRoundFinished()
        {
            // Stopping first prevents further ticks while the result is stored asynchronously.
            timer.Stop();
            
            if (CurrentRoundResult == null)
                return;
            
            // Check round result
            if (CurrentRoundResult.NumCorrect >= CurrentRoundResult.MinNumCorrect &&
                (double) CurrentRoundResult.NumCorrect / CurrentRoundResult.NumPresented > 0.8)
                CurrentRoundResult.LevelCompleted = true;

            // Stored before RoundFinished fires, so handlers that call LoadResults or StartRound
            // with null already see this round.
            await StoreResult(CurrentRoundResult);
            
            RoundFinished?.Invoke(CurrentRoundResult);
        }

        public bool SelectIsSame(bool isCurrentSame)
        {
            if (CurrentLevel == null)
                return false;
            
            bool isCorrect = false;
            // Until N + 1 symbols have been shown there is no symbol N steps back, so the answer
            // counts as wrong and nothing is dequeued.
            if (symbolHistory.Count == CurrentLevel.N + 1)
            {
                // We have n + 1 symbols in queue. Check if the symbol n steps back is the same as the current (n + 1 symbols back) one.
                var symbols = symbolHistory.ToArray();
                // symbols[0] is the oldest queued symbol and symbols[N] the newest; with N = 2 and
                // a queue of 1, 0, 1 a same answer is correct.
                if (isCurrentSame)
                    isCorrect = symbols[CurrentLevel.N] == symbols[0];
                else
                    isCorrect = symbols[CurrentLevel.N] != symbols[0];
                
                // We have checked the leftmost symbol of n + 1 symbols in queue. It can be discarded now.
                symbolHistory.Dequeue();
            }
            
            if (isCorrect && CurrentRoundResult != null)
                CurrentRoundResult.NumCorrect++;
            
            return isCorrect;
        }

        public int GetNextSymbol()
        {
            if (CurrentLevel == null)
                return -1;
            
            // The window is trimmed here only when SelectIsSame has not already done it, so the
            // queue holds at most N + 1 after the enqueue below.
            if (symbolHistory.Count == CurrentLevel.N + 1)
            {
                // We have now n + 1 symbols in queue. Discard the leftmost symbol because we will not need it anymore.
                symbolHistory.Dequeue();
            }

            int nextSymbol = -1;
            
            if (lastSymbol != -1)
            {
                // Pick a new symbol that is not same as lastSymbol but with x % chance to get same symbol as last time
                nextSymbol = lastSymbol;
                
                // Next(0, 3) returns 0, 1 or 2, so the last symbol repeats with a one-in-three
                // chance and otherwise a different one is drawn.
                if (new Random().Next(0, 3) != 0) // x % chance of picking the same as last
                {
                    // Redraws until the symbol differs, which needs NumSymbols of at least 2 to
                    // end; every Levels entry has that.
                    for (; nextSymbol == lastSymbol; nextSymbol = new Random().Next(0, CurrentLevel.NumSymbols))
                        continue;
                }
            }
            else
                // No symbol yet. Pick random symbol
                nextSymbol = new Random().Next(0, CurrentLevel.NumSymbols);
            
            // Add symbol to history
            symbolHistory.Enqueue(nextSymbol);
            
            // Remember the last issued symbol
            lastSymbol = nextSymbol;

            // NumPresented is the denominator of the completion ratio, so it counts every issued
            // symbol.
            if (CurrentRoundResult != null)
                CurrentRoundResult.NumPresented++;
            
            return nextSymbol;
        }
        
        private string GetResultsCacheKey()
        {
            // User.Id keys the list, so each user keeps a separate history.
            return string.Format(RESULTS_CACHE_KEY, User.Id);
        }

        public async Task<List<NBackGameRoundResultModel>> LoadResults()
        {
            string cacheKey = GetResultsCacheKey();
            
            try
            {
                return await BlobCache.LocalMachine.GetObject<List<NBackGameRoundResultModel>>(cacheKey);
            }
            catch (KeyNotFoundException e)
            {
                // Akavache reports a missing key as KeyNotFoundException, so a user with no rounds
                // yet gets an empty list.
                return new List<NBackGameRoundResultModel>(10);
            }
        }
        
        private async Task StoreResult(NBackGameRoundResultModel result)
        {
            string cacheKey = GetResultsCacheKey();
            // The whole list is read, extended and written back, so every round is kept in one
            // growing cached list.
            var results = await LoadResults();
            results.Add(result);
            await BlobCache.LocalMachine.InsertObject(cacheKey, results);
        }
    }
}
