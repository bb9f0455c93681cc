/*
 * Picks a batch of levels from three level streams (letters, words and a third stream used for
 * fluency), or a single auditory duration level instead. Each stream is copied, narrowed to the
 * restriction list and shuffled. An extra probability from the player's letter knowledge and a
 * fluency probability from the highest word adaptation index then decide the mix. One word level
 * and one letter level may be placed first, and the rest is filled by weighted random picks. Each
 * pick is removed from its stream copy, so no level appears twice.
 */
using System;
using System.Collections.Generic;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.Protobuf.Analysis;
using QuateVia.Protobuf.Logging;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using Quatevia.levels;
using QuateVia.stringutils;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuateVia.levelchooser
{ 
    class EkapeliAlkuLevelChooser : LevelChooser
    {
        private string wordStreamName;
        private string letterStreamName;
        private string fluencyStreamName;
        private string auditoryDurationLevelName;

        public EkapeliAlkuLevelChooser(string letterStream, string wordStream, string fluencyStreamName, string auditoryDurationLevelName)
        {
            letterStreamName = letterStream;
            wordStreamName = wordStream;
            this.fluencyStreamName = fluencyStreamName;
            this.auditoryDurationLevelName = auditoryDurationLevelName;
        }

        public List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
        {
            GameLevels gameLevels = GameLevels.Instance;

            GameLevelStream letters = HandleRestriction(gameLevels.CopyStream(letterStreamName), restrictToLevels);
            GameLevelStream words = HandleRestriction(gameLevels.CopyStream(wordStreamName), restrictToLevels);
            GameLevelStream extras = HandleRestriction(gameLevels.CopyStream(fluencyStreamName), restrictToLevels);

            ReadingLevelSetting readingLevel = PlayerHandler.CurrentPlayer.progress.GetReadingLevelSetting();

            if (letters != null)
                letters.streamLevels.Shuffle();

            if (words != null)
                words.streamLevels.Shuffle();

            if (extras != null)
                extras.streamLevels.Shuffle();
            
			List<GameLevel> levelsFromStream = new List<GameLevel>(preferredCount);
    
            // Level was not letter nor word level, this is the probability for being an extra level
            float extraProbability = 0f;

            // Calculate the extra probability if it wasn't forced before
            if (words.streamLevels.Count > 0)
            {
                // However the probability depends on the success in LetterScreen!

                int knownCount = 0;
                string[] letterCandidates = GameSettings.LetterScreenLetters;
                for (int i = 0; i < letterCandidates.Length; i++)
                {
                    string s = letterCandidates[i];

                    float small = PlayerKnowledge.GetItemKnowledge(s.ToLowerInvariant());
                    float upper = PlayerKnowledge.GetItemKnowledge(s.ToUpperInvariant());

                    float greater = Mathf.Max(small, upper);

                    // A letter counts as known when either its lower- or upper-case form has a
                    // knowledge value of at least 4.
                    if (greater >= 4f)
                    {
                        knownCount++;
                    }
                }

                float fraction = (float)knownCount / (float)letterCandidates.Length;

                // Only letter knowledge above one half raises the chance. With 20 letters, 15
                // known gives (0.75 - 0.5) * 2 = 0.5, 10 or fewer give 0, and all 20 give 1.
                extraProbability = Math.Max(0f, (fraction - 0.5f) * 2f);
            }

            // Words and Fluency settings set it to 1, so every fill pick below moves from letters
            // to the word stream unless the fluency stream overrides it.
            if (readingLevel == ReadingLevelSetting.Words || readingLevel == ReadingLevelSetting.Fluency)
                extraProbability = 1;

            float probabilityAuditoryDuration = extraProbability * 0.1f;

            // Only Letters and Words keep the scaled value, for example 0.5 * 0.1 = 0.05.
            // AuditoryDuration forces it to 1 and every other setting to 0.
            if (readingLevel == ReadingLevelSetting.AuditoryDuration)
                probabilityAuditoryDuration = 1.0f;
            else if (readingLevel != ReadingLevelSetting.Letters && readingLevel != ReadingLevelSetting.Words)
                probabilityAuditoryDuration = 0;

            if (probabilityAuditoryDuration > 0)
            {
                if (readingLevel != ReadingLevelSetting.AuditoryDuration)
                {
                    List<bool> historic = AuditoryDurationAdaptation.GetAnswerHistory();
                    // With more than five recorded answers, the chance scales with the wrong
                    // share. A 0.7 correct share gives 0.3 wrong and a multiplier of 3, turning
                    // 0.1 into 0.3, and the result is capped at 0.5. A history with every answer
                    // correct drops it to 0.
                    if (historic.Count > 5)
                    {
                        float inverseLevel = 1f - AuditoryDurationAdaptation.GetHistoricCorrectPercentage(historic);
                        float multiplier = inverseLevel * 10f;
                        probabilityAuditoryDuration = Mathf.Min(0.5f, probabilityAuditoryDuration*multiplier);
                        if (Game.IsDebugBuild)
                            Debug.Log(" - Wrong percentage: " + inverseLevel + " for " + historic.Count + " samples -> " + probabilityAuditoryDuration);
                    }
                }

                // When this hits, the batch is only the one auditory duration level, whatever
                // preferredCount asks for.
                if (Random.value < probabilityAuditoryDuration)
                {
                    if (Game.IsDebugBuild)
                        Debug.Log(" - FORCE AUDITORY DURATION level, likelyhood was " + probabilityAuditoryDuration);
                    var levelNextLetter = gameLevels.GetLevel(auditoryDurationLevelName).DeepCopy();
                    genericModuleChooser.ChooseGenericModule(levelNextLetter);
                    levelsFromStream.Add(levelNextLetter);
                    return levelsFromStream;
                }
            }

            int maxFluency = 0;
            // fluency probability calculation
            Dictionary<string, int> fluency = PlayerHandler.CurrentPlayer.progress.GetSetting<Dictionary<string, int>>(ProgressID.EkapeliAlkuWordAdaptationIndex);
            if (fluency != null)
            {
                foreach (var pair in fluency)
                {
                    maxFluency = Mathf.Max(maxFluency, pair.Value);
                }
            }
           
            // The fluency chance starts above an index of 250 and rises 0.002 per point: 400 gives
            // 0.3, 550 gives 0.6 and 750 gives 1.
            float fluencyProbability= Math.Max(0, (maxFluency - 250) * 0.002f);
            if (readingLevel == ReadingLevelSetting.Fluency)
                fluencyProbability = 1;
            // Any fluency chance puts the first shuffled word level at the front. A letter level
            // follows only below 0.6, so 0.3 yields one of each and 0.7 only the word level.
            if (fluencyProbability > 0f && words.streamLevels.Count > 0)
            {
                levelsFromStream.Add(words.streamLevels[0]);
				words.streamLevels.RemoveAt(0);
            }
			
            if (fluencyProbability < 0.6f && letters.streamLevels.Count > 0)
            {
                levelsFromStream.Add(letters.streamLevels[0]); 
                letters.streamLevels.RemoveAt(0);
            }
			
            // If we have enough levels, don't loop them
            for (int safetyCount = 0; levelsFromStream.Count < preferredCount && safetyCount < 100; safetyCount++)
            {
                // At most 100 passes are made, so when the streams run out the batch may end
                // shorter than preferredCount. Each pass starts from letters, may switch to words
                // with extraProbability, and then to the fluency stream. The fluency chance drops
                // to 40% of itself after each use, for example 1, 0.4, 0.16.
                GameLevelStream gameLevelStreamToUse = letters;
				
                if (Random.Range(0f, 1f) < extraProbability)
                {
                    gameLevelStreamToUse = words;
				}
				if (Random.Range(0f, 1f) < fluencyProbability)
				{
					gameLevelStreamToUse = extras;
					fluencyProbability*=0.4f;
                }

                float totalProbability = 0f;

                // Calculate the total probability of all levels
                for (int i = 0; i < gameLevelStreamToUse.streamLevels.Count; i++)
                {
                    // Weighted pick: with multipliers 1, 2 and 1 the total is 4, and a random 2.5
                    // is first below the running sum at the second level (sums 1, then 3). An
                    // empty stream gives a total of 0 and adds nothing in that pass.
                    float probability = gameLevelStreamToUse.streamLevels[i].levelProbabilityMultiplier;
                    totalProbability += probability;
                }

                // Get a random number based on the total probability
                float probabilityRandom = Random.Range(0f, totalProbability);
                float totalProbabilityOfPickedLevels = 0f;
                // And check which level it matches
                
                for (int i = 0; i < gameLevelStreamToUse.streamLevels.Count; i++)
                {
                    float probability = gameLevelStreamToUse.streamLevels[i].levelProbabilityMultiplier;
					totalProbabilityOfPickedLevels+=probability;
                   
                    if (probabilityRandom < totalProbabilityOfPickedLevels)
                    {
                        var levelNextLetter = gameLevelStreamToUse.streamLevels[i];
                        levelsFromStream.Add(levelNextLetter);
                        // Removing the pick from the stream copy keeps it from being chosen again
                        // in this batch.
                        gameLevelStreamToUse.streamLevels.RemoveAt(i);
                        break;
                    }
                }
            }

            return levelsFromStream;
        }

        private GameLevelStream HandleRestriction(GameLevelStream gameLevelStream, string[] restrictToLevels)
        {
            // A null restriction keeps the stream as it is. Otherwise, levels whose FullName is
            // not an exact match are removed, and stepping i back re-checks the element that
            // shifted into the removed slot.
            if (restrictToLevels != null)
            {
                for (int i = 0; i < gameLevelStream.streamLevels.Count; i++)
                {
                    // search from levels in restriction
                    bool found = false;

                    for (int r = 0; r < restrictToLevels.Length; r++)
                    {
                        if (restrictToLevels[r] == gameLevelStream.streamLevels[i].FullName)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        gameLevelStream.streamLevels.RemoveAt(i);
                        i--;
                    }
                }
            }
            return gameLevelStream;
        }
    }
}
