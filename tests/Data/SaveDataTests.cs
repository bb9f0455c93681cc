/*
 * Checks that each protobuf save type, written and read back with ProtoSerializer, holds the same
 * data it was given. RoundTrip serializes and deserializes one object as its declared type T, then
 * hands both copies to AssertFieldsEqual. That method walks every public and non-public instance
 * field by reflection. It compares nulls, strings and primitives with Equals, goes through
 * enumerables item by item in order, and recurses into the fields of any other object. Each
 * failure message carries a path that names the field. A second test pins the exact bytes written
 * for a trial whose optional field is zero.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuateVia.Protobuf;
using QuateVia.Protobuf.Analysis;
using QuateVia.Protobuf.GameObject;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.Player;
using QuateVia.Protobuf.User;
using QuateVia.ValtaNix.serialization;
using Xunit;

namespace QuateVia.Tests
{
    public class SaveDataTests
    {
        [Fact]
        public void EverySaveFileReadsBackEqual()
        {
            // Every nested level is filled: a map of two played levels, one holding two results,
            // so the comparison reaches lists inside maps inside the progress.
            RoundTrip(new ProtoPlayerProgress
            {
                playerID = 7, coinCount = 120, timeStamp = 638000000000000000L,
                progressData = new List<ProtoPlayerProgressData> { new ProtoPlayerProgressData { progressID = 3, dataType = 2, bytes = new byte[] { 1, 0, 255 } } },
                playedLevels = new ProtoPlayedLevels
                {
                    levels = new Dictionary<string, ProtoPlayedLevel>
                    {
                        ["s1/l1"] = new ProtoPlayedLevel
                        {
                            levelName = "s1/l1", timesTried = 3, timesPassedOrSkipped = 2,
                            levelResults = { new ProtoPlayedLevelResult(9, 1, 1234L), new ProtoPlayedLevelResult(10, 0, -1) }
                        },
                        ["s1/l2"] = new ProtoPlayedLevel { levelName = "s1/l2", timesTried = 1 }
                    }
                }
            });

            // Zero and non-zero counts are mixed, so a count that comes back changed in either
            // direction fails the comparison.
            ProtoItemDistractorKnowledge knowledge = new ProtoItemDistractorKnowledge("a")
            {
                timesAppearedAsTarget = 5, timesCorrectAsTarget = 4, timesAppearedAsDistractorInAllTrials = 0,
                timesWronglySelectedAsDistractor = 2, timesAppearedAsDistractorInCorrectTrial = 1
            };
            knowledge.distractorData["o"] = new ProtoDistractorData { timesAppearedInAllTrials = 3, timesWronglySelected = 1 };
            // An entry with every count left at default checks that an all-default value in a map
            // still comes back as its own entry.
            knowledge.distractorData["e"] = new ProtoDistractorData();
            // The Game module time comes from the explicit conversion of a long, so the round trip
            // also covers whatever that conversion fills in.
            RoundTrip(new ProtoAnalysisData
            {
                playerID = 7, totalGameTime = 3600000L, totalLevelTime = 1200000L, totalTrialTime = 900000L, totalTrialSelectableTime = 0,
                itemKnowledge = new Dictionary<string, ProtoItemKnowledge> { ["a"] = new ProtoItemKnowledge("a") },
                itemDistractorKnowledge = new Dictionary<string, ProtoItemDistractorKnowledge> { ["a"] = knowledge, ["o"] = new ProtoItemDistractorKnowledge("o") },
                moduleTimes = new Dictionary<string, ProtoModuleTime>
                {
                    ["Menu"] = new ProtoModuleTime { moduleName = "Menu", totalModuleTime = 60000L },
                    ["Game"] = (ProtoModuleTime)1500L
                },
                dimensionAdaptationStates = new List<ProtoDimensionAdaptationState>
                {
                    new ProtoDimensionAdaptationState { date = 638000000000000000L, totalPlayTime = 5000L, dimensions = new short[] { 1, -2, 300 } }
                }
            });

            // Two users are written: one with every field set, including a list of groups, and one
            // with an empty name. The empty name must come back as an empty string rather than
            // null, because strings are compared with Equals.
            RoundTrip(new ProtoUsersSave
            {
                users = new List<ProtoUser>
                {
                    new ProtoUser
                    {
                        userID = 42, userName = "teacher", timeStamp = 638000000000000000L, deviceName = "pc", refreshToken = "tok",
                        userType = 2, playerGroups = new List<string> { "42_default", "class 1b" }, currentPlayerGroupName = "class 1b"
                    },
                    new ProtoUser { userID = 43, userName = "" }
                }
            });
            RoundTrip(new ProtoUserAutoLogin { gameID = 3, userID = 42 });

            // The second sticker has ID zero and a default vector, so all-zero values are checked
            // next to set ones.
            RoundTrip(new ProtoStickerBook
            {
                availableStickers = new List<int> { 7, 8 },
                pages = new List<ProtoStickerBook.ProtoStickerBookPage>
                {
                    new ProtoStickerBook.ProtoStickerBookPage
                    {
                        pageBackground = "bg1",
                        stickers = new List<ProtoStickerBook.ProtoSticker>
                        {
                            new ProtoStickerBook.ProtoSticker { stickerID = 4, position = new ProtoVector3(1.5f, -2f, 0f) },
                            new ProtoStickerBook.ProtoSticker { stickerID = 0, position = new ProtoVector3() }
                        }
                    }
                }
            });

            ProtoMiniLog miniLog = new ProtoMiniLog { startDate = 1700000000000L, levelName = "s1/l1", levelTime = 42.5f };
            miniLog.trials.Add(new ProtoMiniLogTrial { target = "a|o", answer = "a", answerWasCorrect = true, trialTime = 2.5f, trialSelectableTime = 2f, pauseTime = 0.25f });
            // This trial leaves answerWasCorrect and pauseTime at their defaults, while the first
            // trial sets them.
            miniLog.trials.Add(new ProtoMiniLogTrial { target = "e", answer = "i|e", trialTime = 4f, trialSelectableTime = 3.5f });
            RoundTrip(miniLog);
            // The same mini log is checked again inside the archive, next to a log with no trials,
            // so a nested list of messages is covered as well.
            ProtoMiniLogArchive archive = new ProtoMiniLogArchive(7);
            archive.miniLogs.Add(miniLog);
            archive.miniLogs.Add(new ProtoMiniLog { startDate = 1700000100000L, levelName = "s1/l2" });
            RoundTrip(archive);

            RoundTrip(new ProtoShopProgress { shopName = "stickers", shopProgress = 3, cardPrefabIDs = new List<int> { 1, 5 } });
            // The colour constant is larger than int.MaxValue, so unchecked is needed to keep its
            // bits as a negative int.
            RoundTrip(new ProtoAvatarSettings
            {
                playerID = 7, gender = 1, hairColorPrefabID = 2, clothesColorPrefabID = 3, pantsColorPrefabID = 4,
                skinColor = unchecked((int)0xFFC08060), equippedItems = new List<int> { 11, 12 }
            });

            // A map object is saved and loaded as ProtoGameObject (SaveableMapObject); a prefab comes back as its subtype.
            RoundTrip<ProtoGameObject>(new ProtoDynamicPrefab
            {
                prefabAssetPath = "Prefabs/Tree", name = "tree", objectSceneID = 5, isActive = true, parentGameObjectSceneID = 2,
                position = new ProtoVector3(1f, 2f, 3f), rotation = new ProtoQuaternion(0f, 0f, 0.7071f, 0.7071f), scale = new ProtoVector3(1f, 1f, 1f),
                additionalDataBytes = new byte[] { 9, 8, 7 }
            });
        }

        [Fact]
        public void ZeroOptionalFieldIsSkippedAndReadsBackAsDefault()
        {
            // pauseTime is set to zero explicitly, which equals its default.
            byte[] bytes = ProtoSerializer.SerializeProtoObject(new ProtoMiniLogTrial { target = "a", pauseTime = 0f });

            // target, then the required answerWasCorrect, trialTime and trialSelectableTime even at zero; no pauseTime (field 6)
            Assert.Equal(new byte[] { 0x0A, 1, (byte)'a', 0x18, 0, 0x25, 0, 0, 0, 0, 0x2D, 0, 0, 0, 0 }, bytes);
            ProtoMiniLogTrial trial = ProtoSerializer.DeserializeProtoObject<ProtoMiniLogTrial>(bytes);
            Assert.Equal("a", trial.target);
            // answer was never set, so it reads back as null, and pauseTime, absent from the
            // bytes, comes back as zero.
            Assert.Null(trial.answer);
            Assert.Equal(0f, trial.pauseTime);
        }

        /// <summary>
        /// T is both the type written and the type read. The explicit type argument at a call site
        /// decides which type the reader builds, as with ProtoGameObject above.
        /// </summary>
        private static void RoundTrip<T>(T data)
        {
            T read = ProtoSerializer.DeserializeProtoObject<T>(ProtoSerializer.SerializeProtoObject(data));
            AssertFieldsEqual(data, read, typeof(T).Name);
        }

        // Compares the fields of two save objects, lists and maps item by item.
        private static void AssertFieldsEqual(object expected, object actual, string path)
        {
            // Comparison ends here: null on either side, strings and primitives are compared with
            // Equals, so a null read for a set value, or the reverse, fails with the path. Structs
            // such as KeyValuePair are not primitive and fall through to the field walk.
            if (expected == null || actual == null || expected is string || expected.GetType().IsPrimitive)
            {
                Assert.True(Equals(expected, actual), path + ": expected " + expected + ", read " + actual);
                return;
            }
            // Types must match exactly, so a subtype that reads back as its base, or the reverse,
            // fails here before any field is compared.
            Assert.True(expected.GetType() == actual.GetType(), path + ": read as " + actual.GetType().Name);
            // Lists, arrays and maps are compared in enumeration order, so a map holding the same
            // pairs in another order would fail. Strings never get here, as they were handled
            // above.
            if (expected is IEnumerable items)
            {
                object[] e = items.Cast<object>().ToArray(), a = ((IEnumerable)actual).Cast<object>().ToArray();
                // Lengths are checked before any item, so a shorter list never gets indexed past
                // its end.
                Assert.True(e.Length == a.Length, path + ": " + e.Length + " items written, " + a.Length + " read");
                for (int i = 0; i < e.Length; i++)
                {
                    AssertFieldsEqual(e[i], a[i], path + "[" + i + "]");
                }
                return;
            }
            // Non-public fields are included, so the backing fields of properties are compared
            // too. The fields come from the expected type, which equals the actual type after the
            // check above.
            foreach (FieldInfo field in expected.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                AssertFieldsEqual(field.GetValue(expected), field.GetValue(actual), path + "." + field.Name);
            }
        }
    }
}
