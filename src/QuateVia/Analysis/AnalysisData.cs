/*
 * Holds one player's learning-analysis record in a single protobuf object and stores it as one
 * AES-encrypted file per player. The record covers per-item knowledge, per-item target and
 * distractor counts, per-module play times, running time totals and dated adaptation snapshots.
 * The counting and setting methods write straight into that object and most report through
 * Changed, marked DoesNotTriggerSaveToServer. LoadFromFile reads the file under a static lock and
 * hands the bytes to Deserialize, which turns any null collection into an empty one so callers can
 * index them without checks. Serialize supplies the bytes that SaveToDisk writes, and null or
 * empty bytes delete the file instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.files;
using QuateVia.ValtaNix;
using QuateVia.ValtaNix.serialization;
using QuateVia.player;
using QuateVia.Protobuf.Analysis;
using UnityEngine;

namespace QuateVia.Analysis {
	public class AnalysisData : ChangeablePlayerData, IGraphoSerializable {
		public const String FILE_NAME = "analysisdata";
		ProtoAnalysisData protoData;
		private DefaultDelegate _changeEvent;
		
		/// <summary>
		/// Used by LoadFromFile(FileInfo), whose Deserialize call replaces protoData when the file
		/// has bytes. dimensionAdaptationStates is not created here; AddDimensionAdaptationState
		/// and Deserialize create it when it is null.
		/// </summary>
		private AnalysisData() {
			protoData = new ProtoAnalysisData();
			protoData.itemKnowledge = new Dictionary<string, ProtoItemKnowledge>();
			protoData.itemDistractorKnowledge = new Dictionary<string, ProtoItemDistractorKnowledge>();
			protoData.moduleTimes = new Dictionary<string, ProtoModuleTime>();
		}

		/// <summary>
		/// Builds a fresh, empty record for a player who has no saved data, or for player 0.
		/// </summary>
		private AnalysisData(long id) {
			protoData = new ProtoAnalysisData();
			protoData.playerID = id;
			protoData.itemKnowledge = new Dictionary<string, ProtoItemKnowledge>();
			protoData.itemDistractorKnowledge = new Dictionary<string, ProtoItemDistractorKnowledge>();
			protoData.moduleTimes = new Dictionary<string, ProtoModuleTime>();
		}

		public event DefaultDelegate ChangeEvent {
			add { _changeEvent = (DefaultDelegate)DelegateHelper.RegisterEvent(_changeEvent, value); }
			remove { _changeEvent -= value; }
		}

		public override long PlayerID {
			get { return protoData.playerID; }
			set {
				if(value != protoData.playerID) {
					lock(protoData) {
						protoData.playerID = value;
					}
				}
			}
		}

		
		//=============================================================
        //Doing analysis for module times
        //=============================================================
		public Dictionary<string, ProtoModuleTime> ModuleTimes {
			get { return protoData.moduleTimes; }
		}

        /// <summary>
        /// totalGameTime only grows in IncreaseModuleTime, so it equals the sum of all clamped
        /// module times added there.
        /// </summary>
        public Int64 TotalGameTimeMS {
            get { return protoData.totalGameTime; }
        }
        public float TotalGameTimeSeconds {
            get { return TimeUnits.MSToSec(TotalGameTimeMS); }
        }

        public Int64 TotalLevelTimeMS {
			get { return protoData.totalLevelTime; }
		}

		public List<ProtoDimensionAdaptationState> DimensionAdaptationStates {
			get { return protoData.dimensionAdaptationStates; }
			// Assigning the list here does not call Changed, unlike AddDimensionAdaptationState.
			set { protoData.dimensionAdaptationStates = value; }
		}

		internal void SetItemKnowledge(string content, ProtoItemKnowledge k) {
			protoData.itemKnowledge[content] = k;
			Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
		}

		/// <summary>
		/// An unknown key gets a new object that is not stored. Changes to it are kept only if it
		/// is passed back through SetItemKnowledge.
		/// </summary>
		internal ProtoItemKnowledge GetItemKnowledge(string content) {
			if(protoData.itemKnowledge.ContainsKey(content)) {
				return protoData.itemKnowledge[content];
			} else {
				return new ProtoItemKnowledge(content);
			}
		}

		/// <summary>
		/// A negative value is dropped without any log, unlike IncreaseModuleTime.
		/// </summary>
		internal void IncreaseTrialTime(int trialTimeMS) {
            if (trialTimeMS >= 0) { 
               protoData.totalTrialTime += trialTimeMS;
		      Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
            }
		}
        internal void IncreaseTrialSelectableTime(int trialSelectableTimeMS)
        {
            if (trialSelectableTimeMS >= 0) { 
                protoData.totalTrialSelectableTime += trialSelectableTimeMS;
		      Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
            }
		}

		/// <summary>
		/// A zero time returns without raising Changed, and a negative time is logged as an error
		/// and dropped. A time above one hour (3,600,000 ms) is logged and clamped. Example: if the
		/// module already holds 5,000 ms and 4,000,000 ms are passed, the module becomes 3,605,000
		/// ms and totalGameTime grows by 3,600,000.
		/// </summary>
		public void IncreaseModuleTime(string moduleName, long timeInMS) {
			if(timeInMS == 0) {
				return;
			} else if(timeInMS < 0) {
				Debug.LogError("Negative module time for module " + moduleName);
				return;
			} else if(timeInMS > 3600000L) {
				Debug.LogWarning(String.Format("Module time for {0} is {1}", moduleName, timeInMS));
				timeInMS = 3600000L;
			}

			long existingModuleTimeMS = 0;
			if(protoData.moduleTimes.ContainsKey(moduleName)) {
				// Relies on the explicit conversions between ProtoModuleTime and long in both
				// directions.
				existingModuleTimeMS = (long)protoData.moduleTimes[moduleName];
			}

			existingModuleTimeMS += timeInMS;
			protoData.totalGameTime += timeInMS;
			protoData.moduleTimes[moduleName] = (ProtoModuleTime)existingModuleTimeMS;
			Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
		}

		internal void IncreaseLevelTime(int levelTImeMS) {
            if (levelTImeMS >= 0)
            { 
                protoData.totalLevelTime += levelTImeMS;
		        Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
            }
		}

		/// <summary>
		/// An unknown item gets a new, unstored object. LetterKnowledge.addItemKnowledge edits it
		/// and then stores it through SetMyItemDistractorKnowledge.
		/// </summary>
		internal ProtoItemDistractorKnowledge GetMyItemDistractorKnowledge(string itemName) {
			if(!protoData.itemDistractorKnowledge.ContainsKey(itemName)) {
				return new ProtoItemDistractorKnowledge(itemName);
			}
			return protoData.itemDistractorKnowledge[itemName];
		}

		// The item's knowledge summed over its spellings that differ only in case ("a", "A"), as a new object.
		internal ProtoItemDistractorKnowledge GetCombinedItemDistractorKnowledge(string itemName) {
			ProtoItemDistractorKnowledge combined = new ProtoItemDistractorKnowledge(itemName);
			foreach(KeyValuePair<string, ProtoItemDistractorKnowledge> kvp in protoData.itemDistractorKnowledge) {
				// The match is case-insensitive, so the exact key is included as well. Every
				// counter is summed into fresh objects, so editing the result leaves the stored
				// entries unchanged.
				if(!kvp.Key.EqualsIgnoreCase(itemName)) {
					continue;
				}
				ProtoItemDistractorKnowledge itemData = kvp.Value;
				combined.timesAppearedAsTarget += itemData.timesAppearedAsTarget;
				combined.timesCorrectAsTarget += itemData.timesCorrectAsTarget;
				combined.timesAppearedAsDistractorInAllTrials += itemData.timesAppearedAsDistractorInAllTrials;
				combined.timesWronglySelectedAsDistractor += itemData.timesWronglySelectedAsDistractor;
				combined.timesAppearedAsDistractorInCorrectTrial += itemData.timesAppearedAsDistractorInCorrectTrial;
				foreach(KeyValuePair<string, ProtoDistractorData> distractor in itemData.distractorData) {
					ProtoDistractorData combinedDistractor;
					// The first time a distractor key appears, a combined entry is created for it,
					// and then its three counts are added. Example: two spellings that each have
					// timesWronglySelected 1 for the same distractor key give 2.
					if(!combined.distractorData.TryGetValue(distractor.Key, out combinedDistractor)) {
						combinedDistractor = new ProtoDistractorData();
						combined.distractorData[distractor.Key] = combinedDistractor;
					}
					combinedDistractor.timesAppearedInAllTrials += distractor.Value.timesAppearedInAllTrials;
					combinedDistractor.timesWronglySelected += distractor.Value.timesWronglySelected;
					combinedDistractor.timesAppearedInCorrectTrial += distractor.Value.timesAppearedInCorrectTrial;
				}
			}
			return combined;
		}

		internal void SetMyItemDistractorKnowledge(ProtoItemDistractorKnowledge itemData) {
			// The entry is keyed by the exact itemName and replaces any entry of that same string.
			protoData.itemDistractorKnowledge[itemData.itemName] = itemData;
			Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
		}

		/// <summary>
		/// The lock is static, so every instance and the static LoadFromFile share it, and reads
		/// and writes of analysis files run one at a time.
		/// </summary>
		private static System.Object fileLockObject = new System.Object();

		public override void SaveToDisk(byte[] bytes) {
			try {
				FileInfo file = GetFile(protoData.playerID);
				lock(fileLockObject) {
					// Null or empty bytes mean there is no data, so the file is removed rather
					// than left empty. Refresh updates the cached Exists state of the FileInfo.
					if(bytes == null || bytes.Length <= 0) {
						if(file.Exists) {
							file.Delete();
							file.Refresh();
						}
					} else {
						FileOperations.WriteBinaryFileAuto(bytes, file, FileFlags.Aes);
					}
				}
			} catch(Exception e) {
				// Errors are only logged, so the caller cannot tell whether the save succeeded.
				Debug.LogException(e);
			}
		}

		public override byte[] Serialize() {
			return ProtoSerializer.SerializeProtoObject(protoData);
		}

		public static AnalysisData LoadFromFile(long playerID) {
			// Player 0 never touches disk and always gets an empty record.
			if(playerID == 0) {
				return new AnalysisData(playerID);
			}

			FileInfo file = GetFile(playerID);
			AnalysisData data = LoadFromFile(file);
			// A missing or empty file gives a fresh record for this id. A record read from file
			// keeps the playerID stored in the file; it is not overwritten with the argument.
			if(data == null) {
				data = new AnalysisData(playerID);
			}
			return data;
		}

		public static AnalysisData LoadFromFile(FileInfo file) {
			// Returns null for a missing or zero-length file so the caller can choose a default.
			// Only the read is under the lock; deserializing happens outside it.
			if(file.Exists && file.Length > 0) {
				byte[] bytes = null;
				lock(fileLockObject) {
					bytes = FileOperations.ReadBinaryFileBytesAuto(file);
				}
				AnalysisData ad = new AnalysisData();
				ad.Deserialize(bytes);
				return ad;
			}
			return null;
		}

		public void Deserialize(byte[] bytes) {
			if(bytes != null && bytes.Length > 0) {
				// With null or empty bytes the current protoData is kept. The checks below fill in
				// any collections that the stored data lacked.
				protoData = ProtoSerializer.DeserializeProtoObject<ProtoAnalysisData>(bytes);
			}
			if(protoData == null) {
				protoData = new ProtoAnalysisData();
			}
			if(protoData.moduleTimes == null) {
				protoData.moduleTimes = new Dictionary<string, ProtoModuleTime>();
			}
			if(protoData.itemKnowledge == null) {
				protoData.itemKnowledge = new Dictionary<string, ProtoItemKnowledge>();
			}
			if(protoData.itemDistractorKnowledge == null) {
				protoData.itemDistractorKnowledge = new Dictionary<string, ProtoItemDistractorKnowledge>();
			}
			if(protoData.dimensionAdaptationStates == null) {
				protoData.dimensionAdaptationStates = new List<ProtoDimensionAdaptationState>();
			}
		}

		public void AddDimensionAdaptationState(DateTime date, long totalPlayTime, short[] adaptationStages) {
			ProtoDimensionAdaptationState state = new ProtoDimensionAdaptationState();
			// The date is stored as DateTime.Ticks.
			state.date = date.Ticks;
			state.dimensions = adaptationStages;
			state.totalPlayTime = totalPlayTime;

			if(protoData.dimensionAdaptationStates == null) {
				protoData.dimensionAdaptationStates = new List<ProtoDimensionAdaptationState>();
			}
			protoData.dimensionAdaptationStates.Add(state);
			Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
		}

		public GraphoSerializableID GetSerializableID() {
			return GraphoSerializableID.AnalysisData;
		}

		public static FileInfo GetFile(long playerID) {
			// Resolves FILE_NAME inside the player's game directory.
			return DataStorage.Instance.GetPlayerGameFile(playerID, FILE_NAME);
		}
	}
}
