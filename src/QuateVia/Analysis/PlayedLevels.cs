/*
 * Keeps per-level play statistics for one player, keyed by level name, with each PlayedLevel entry
 * created on first write. Aggregate counts arrive through AddTimes, which then notifies
 * changedListener, while single results arrive through LevelPlayed, which raises no event. Queries
 * read these counts and combine them with each level's settings (pass type, intention, inactive
 * flag) to decide passed status, the first unpassed level in a stream, star ratings and overall
 * completion. Serialize and Deserialize convert the whole table to and from the protobuf
 * ProtoPlayedLevels map.
 */
using QuateVia.levels;
using System.Collections.Generic;
using QuateVia.Analysis;
using QuateVia.user;
using QuateVia.player;
using QuateVia.adaptation;
using QuateVia.Protobuf.Player;

namespace QuateVia.Analysis
{
    public class PlayedLevels
    {
        private long playerID;
        //level,  played result data
        private Dictionary<string, PlayedLevel> levels = new Dictionary<string, PlayedLevel>();

        public long PlayerID
        {
            set { playerID = value; }
            get { return playerID; }
        }

        public PlayedLevels() { }

        public PlayedLevels(long id)
        {
            playerID = id;
        }

        /// <summary>
        /// Raised only by AddTimes; LevelPlayed and Deserialize change data without firing it.
        /// </summary>
        public event DefaultDelegate changedListener;

        /// <summary>
        /// Creates and stores an empty entry when the name is unknown, so after a LevelPlayed call
        /// the level shows up in IsEmpty and Serialize even with zero counts.
        /// </summary>
        private PlayedLevel GetPlayedLevel(string name)
        {
            if (!levels.ContainsKey(name))
                levels[name] = new PlayedLevel(name);
            return levels[name];
        }

        public void AddTimes(string name, int timesfinished, int timespassed)
        {
            if (Game.IsDebugBuild) UnityEngine.Debug.Log("Level " + name + " finished, " + timespassed + " / " + timesfinished);
            AddTimesInternal(name, timesfinished, timespassed);
            // Fires even when AddTimesInternal rejected the input and nothing changed.
            if (changedListener != null)
                changedListener();
        }

        void AddTimesInternal(string name, int timesfinished, int timespassed)
        {
            if (string.IsNullOrEmpty(name))
            {
                UnityEngine.Debug.LogWarning("Empty name");
                return;
            }
            // Rejects the call only when both counts are non-positive, so a call such as (3, -1)
            // still adds three tries and subtracts one pass.
            if (timesfinished <= 0 && timespassed <= 0)
            {
                UnityEngine.Debug.LogWarning("Nothing to add");
                return;
            }
            var pl = GetPlayedLevel(name);

            // Each count is narrowed to short before adding, so values outside the short range
            // wrap.
            pl.timesTried += (short)timesfinished;
            pl.timesPassedOrSkipped += (short)timespassed;
        }

        /// <summary>
        /// Sums every stored entry, including levels that are now inactive.
        /// </summary>
        public virtual int GetTimesTriedAllLevels()
        {
            int ret = 0;
            foreach (PlayedLevel pl in levels.Values)
            {
                ret += pl.timesTried;
            }
            return ret;
        }

        public virtual int GetTimesTried(string name)
        {
            if (levels.ContainsKey(name))
                return levels[name].timesTried;
            return 0;
        }

        /// <summary>
        /// Sums timesPassedOrSkipped, so skipped levels count the same as passed ones.
        /// </summary>
        public virtual int GetTimesPassed()
        {
            int ret = 0;
            foreach (PlayedLevel pl in levels.Values)
            {
                ret += pl.timesPassedOrSkipped;
            }
            return ret;
        }

        public virtual int GetTimesPassed(string name)
        {
            if (levels.ContainsKey(name))
                return levels[name].timesPassedOrSkipped;
            return 0;
        }

        public int GetTimesPassed(GameLevel level)
        {
            if (level == null || level.settings == null || string.IsNullOrEmpty(level.FullName))
                return 0;
            // NeverPass levels report zero passes even when a positive count is stored.
            if (level.settings.passSettings.levelPassType == LevelPassType.NeverPass)
                return 0;
            return GetTimesPassed(level.FullName);
        }

        /** Call this when level played.
         * @param timestamp Millisecs since Unix epoch (1.1.1970) */
        public void LevelPlayed(string levelName, short correctAnswersInLevel, short wrongAnswersInLevel, long levelTimeStamp)
        {
            if (Game.IsDebugBuild) UnityEngine.Debug.Log(string.Format("Level {0}, result {1} / {2}, timestamp {3}",
                levelName, correctAnswersInLevel, correctAnswersInLevel + wrongAnswersInLevel, levelTimeStamp));
            GetPlayedLevel(levelName)
                .LevelPlayed(correctAnswersInLevel, wrongAnswersInLevel, levelTimeStamp);
        }

        public bool IsEmpty()
        {
            return levels == null || !(levels.Count > 0);
        }

        /// <summary>
        /// Uses only the stored pass count and ignores the level's pass type, unlike the GameLevel
        /// overload.
        /// </summary>
        public bool IsPassed(string levelName)
        {
            if (string.IsNullOrEmpty(levelName))
                return false;
            return GetTimesPassed(levelName) > 0;
        }


        /// <summary>
        /// Returns true for a stream with no levels; otherwise stops at the first level not passed.
        /// </summary>
        public bool IsStreamPassed(GameLevelStream stream)
        {
            for (int i = 0; i < stream.streamLevels.Count; ++i)
            {
                var level = stream.streamLevels[i];
                if (!IsPassed(level))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The checks run in order: NeverPass always means not passed; Always counts any single try
        /// as a pass; other types need a stored pass.
        /// </summary>
        public bool IsPassed(GameLevel level)
        {
            if (level == null || level.settings == null || string.IsNullOrEmpty(level.FullName))
                return false;
            if (level.settings.passSettings.levelPassType == LevelPassType.NeverPass)
                return false;
            if (level.settings.passSettings.levelPassType == LevelPassType.Always && GetTimesTried(level.FullName) > 0)
                return true;
            return GetTimesPassed(level.FullName) > 0;
        }

        // --- Data structures and USERS ---

        /**
         * Gets player associated with this <code>PlayedLevels</code> object.
         */
        public Player GetPlayer()
        {
            // Resolved through whichever user is current at call time, so the result can change if
            // the current user changes.
            return UserHandler.Instance.CurrentUser.GetPlayer(playerID);
        }

        /// <summary>
        /// Returns null, not an empty list, for a level with no entry.
        /// </summary>
        public List<ProtoPlayedLevelResult> GetLevelResults(string levelName)
        {
            if (levels.ContainsKey(levelName))
                return levels[levelName].LevelResults;
            return null;
        }

        public ProtoPlayedLevelResult GetBestResult(string levelName)
        {
            if (levels.ContainsKey(levelName))
                return levels[levelName].GetBestResult();
            return null;
        }

        /// <summary>
        /// Output keys come from each entry's levelName rather than from the dictionary key.
        /// </summary>
        public ProtoPlayedLevels Serialize()
        {
            ProtoPlayedLevels protoData = new ProtoPlayedLevels();
            protoData.levels = new Dictionary<string, ProtoPlayedLevel>();
            foreach (var pl in levels.Values)
            {
                protoData.levels[pl.levelName] = pl.ProtoData;
            }
            return protoData;
        }

        /// <summary>
        /// Merges into the existing table: entries with the same name are replaced, others are
        /// kept, and a null message leaves the table unchanged.
        /// </summary>
        public void Deserialize(ProtoPlayedLevels protoData)
        {
            if (levels == null)
                levels = new Dictionary<string, PlayedLevel>();

            if (protoData != null && protoData.levels != null)
            {
                foreach (var pl in protoData.levels.Values)
                {
                    levels[pl.levelName] = new PlayedLevel(pl);
                }
            }
        }

        /// <summary>
        /// Returns Count when every level is passed, so the result lies between 0 and Count.
        /// </summary>
        public int NextLevelIndex(GameLevelStream stream)
        {
            for (int i = 0; i < stream.streamLevels.Count; ++i)
            {
                var level = stream.streamLevels[i];
                if (!IsPassed(level))
                    return i;
            }
            return stream.streamLevels.Count;
        }

        public LevelStars GetLevelStars(GameLevel level, ProtoPlayedLevelResult bestResult = null)
        {
            return GetLevelStars(level, IsPassed(level), bestResult);
        }

        /// <summary>
        /// LEVEL levels can earn up to three stars and ASSESSMENT_LEVEL levels one; a pass gives
        /// one star, and only three-star levels can get more, based on the best recorded result.
        /// </summary>
        public LevelStars GetLevelStars(GameLevel level, bool passed, ProtoPlayedLevelResult bestResult = null)
        {
            LevelStars ret = new LevelStars();
            if (level.settings.analysisSettings.levelIntention == LevelIntention.LEVEL)
            {
                ret.maxStars = 3;
            }
            else if (level.settings.analysisSettings.levelIntention == LevelIntention.ASSESSMENT_LEVEL)
            {
                ret.maxStars = 1;
            }
            if (passed)
            {
                ret.stars = 1;
                if (ret.maxStars == 3)
                {
                    // The stored best result is looked up only when the caller did not pass one
                    // in.
                    if (bestResult == null)
                    {
                        bestResult = GetBestResult(level.FullName);
                    }
                    // A best result with no correct answers leaves the score at one star.
                    if (bestResult != null && bestResult.correct > 0)
                    {
                        // A result with no wrong answers gets all three stars.
                        if (bestResult.wrong <= 0)
                        {
                            ret.stars = 3;
                        }
                        else
                        {
                            int total = bestResult.correct + bestResult.wrong;
                            // Two stars need at least 85% of answers correct, rounded to the
                            // nearest whole answer: 7 correct and 1 wrong gives a total of 8, 6.8
                            // rounds to 7, and 7 ≥ 7 earns two stars; 5 correct and 2 wrong gives
                            // 5.95, which rounds to 6, so 5 stays at one star.
                            int fully_correct_limit = UnityEngine.Mathf.RoundToInt(total * 0.85f);
                            // For totals of 1 to 3 the rounded limit equals the total and cannot
                            // be reached once there is any wrong answer, so one wrong answer is
                            // allowed instead: 2 correct and 1 wrong earns two stars.
                            if (fully_correct_limit >= total)
                            {
                                if (bestResult.wrong <= 1)
                                    ret.stars = 2;
                            }
                            else if (bestResult.correct >= fully_correct_limit)
                            {
                                ret.stars = 2;
                            }

                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// The parameter hides the levels field, so the list is built from the given GameLevels and
        /// not from the stored results.
        /// </summary>
        public float GetPassedPercentage(GameLevels levels)
        {
            List<GameLevel> levelList = new List<GameLevel>();
            levels.GetLevelList(levelList);
            int n = 0;
            int numberOfActual = 0;
            for (int i = 0; i < levelList.Count; ++i)
            {
                GameLevel gameLevel = levelList[i];
                // Levels with no settings or marked inactive are excluded from both the numerator
                // and the denominator.
                if (gameLevel.settings == null || gameLevel.settings.inactive)
                {
                    continue;
                }
                ++n;
                if (IsPassed(gameLevel))
                    ++numberOfActual;
            }
            // For example, 3 passed out of 4 active levels gives 0.75; with no active levels this
            // is 0f/0f, which yields NaN.
            return (float)numberOfActual / (float)n;
        }
    }
}
