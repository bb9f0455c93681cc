/*
 * Wraps a ProtoPlayedLevel, exposing its name, try counters and per-play results, and picks the
 * best result by percentage. The name constructor starts a fresh record, and the other constructor
 * wraps the given one.
 */
using System.Collections.Generic;
using QuateVia.Protobuf.Player;

namespace QuateVia.Analysis {
	public class PlayedLevel {
		private ProtoPlayedLevel protoData;

		public PlayedLevel(string name) {
			protoData = new ProtoPlayedLevel();
			protoData.levelName = name;
		}

		public PlayedLevel(ProtoPlayedLevel level) {
			protoData = level;
		}
		
		public ProtoPlayedLevel ProtoData {
			get { return protoData; }
		}

		
		public string levelName { 
			get { return protoData.levelName; }
		}

		public short timesTried {
			get { return protoData.timesTried; }
			set { protoData.timesTried = value; }
		}
		public short timesPassedOrSkipped {
			get { return protoData.timesPassedOrSkipped; }
			set { protoData.timesPassedOrSkipped = value; }
		}

		/// <summary>
		/// Can be null until LevelPlayed runs for the first time.
		/// </summary>
		public List<ProtoPlayedLevelResult> LevelResults {
			get { return protoData.levelResults; }
		}

		public void LevelPlayed(short correct, short wrong, long levelTimeStamp) {
			// The results list is created on the first recorded play.
			if(protoData.levelResults == null) {
				protoData.levelResults = new List<ProtoPlayedLevelResult>();
			}
			protoData.levelResults.Add(new ProtoPlayedLevelResult(correct, wrong, levelTimeStamp));
		}

		/// <summary>
		/// The highest Percentage wins, and the strict &gt; keeps the earliest of tied results.
		/// Example: results of 0.5, 0.8 and 0.8 return the first 0.8. Results at 0 are never
		/// chosen, so the method returns null when there are no results or all are 0.
		/// </summary>
		public ProtoPlayedLevelResult GetBestResult() {
			ProtoPlayedLevelResult bestResult = null;
			float percent = 0;
			if(protoData.levelResults != null && protoData.levelResults.Count > 0) {
				for(int i = 0; i < protoData.levelResults.Count; i++) {
					ProtoPlayedLevelResult level = protoData.levelResults[i];
					float p = level.Percentage;
					if(p > percent) {
						percent = p;
						bestResult = level;
					}
				}
			}
			return bestResult;
		}
		
	}
}
