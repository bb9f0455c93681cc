namespace QuateVia.ingame
{
	using System;
	using System.Text;
	using levels;

	internal class DemoParser
	{
		/**
		 * Method gets a demosequence element and updates the original demosequence to be parsed next.
		 * If the level did not have the demosequence element, it defaults to standard demo algorithm which is used when exiting real levels in the demo. 
		 * If the level did define demosequence element, the method remove from the sequence all elements used in the demo getDemoLevel generates.
		 */
		internal static GameLevel GetDemoLevel(ref GameLevel level)
		{
			GameLevel demoLevel = null;
			if (!String.IsNullOrEmpty(level.settings.demoSettings.demoSequence))
			{
				// Elements are separated by '|'. After trimming, the first character is the token
				// type and the rest is its value, so every element must be non-empty.
				string[] adaptElements = level.settings.demoSettings.demoSequence.Split('|');
				for (int i=0;i<adaptElements.Length;++i)
				{
					adaptElements[i] = adaptElements[i].Trim();
				}
				bool levelFound = false;
				StringBuilder demoStimuli = new StringBuilder();
				StringBuilder demoInstructions = new StringBuilder();
				int idx = 0;
				for (int i = 0; i < adaptElements.Length && !levelFound; ++i)
				{
					var e = adaptElements[i];
					char identifier = e[0];
					string value = e.Substring(1);
					switch (identifier)
					{
						// Pending instruction sounds are prefixed to the next stimulus as
						// "$instr,". Example: "$a|$b|@x|@y" yields "$a,b,x|y" and consumes the
						// whole sequence.
						case '@': // e is same
							if (demoStimuli.Length > 0)
								demoStimuli.Append('|');
							if (demoInstructions.Length > 0)
							{
								// wrap list of instruction sounds in case it has '|' separators
								demoStimuli.Append("$");
								demoStimuli.Append(demoInstructions);
								demoInstructions.Length = 0;
								demoStimuli.Append(",");
							}
							demoStimuli.Append(value);
							idx = i+1;
							break;
						case '$': // instruction sound
							if (demoLevel != null)
							{
								idx = i;
								levelFound = true;
								break;
							}
							if (demoInstructions.Length > 0)
								demoInstructions.Append(',');
							demoInstructions.Append(value);
							break;
						// Instructions collected after the last '@' stay unconsumed because idx
						// still points past that '@'. They therefore precede the level in the next
						// call.
						case '#': // found actual level
							if (demoStimuli.Length > 0)
							{
								levelFound = true; // the join demo of the stimuli before it first, the level next time
								break;
							}
							// A deep copy, so setting the instruction sounds leaves the shared
							// level unchanged.
							demoLevel = GameLevels.Instance.GetLevel(value).DeepCopy();
							if (demoInstructions.Length > 0)
								demoLevel.settings.instructionSettings.instructionSounds = demoInstructions.ToString();
							idx = i+1;
							levelFound = true;
							break;
						default:
							throw new ArgumentException("Parse error in demosequence element: invalid token '" + identifier + value + "'");
					}
				}
				// The remainder is stored in trimmed form. Null marks the sequence as used up.
				if (idx >= adaptElements.Length)
				{
					level.settings.demoSettings.demoSequence = null;
				}
				else
				{
					StringBuilder newSequence = new StringBuilder();
					for (int i = idx;i<adaptElements.Length;++i)
					{
						newSequence.Append(adaptElements[i]);
						if(i<(adaptElements.Length-1))
							newSequence.Append('|');
					}
					level.settings.demoSettings.demoSequence = newSequence.ToString();
				}
				if(demoStimuli.Length > 0)
				{
					demoLevel = CreateJoinDemo(level,demoStimuli.ToString(),null);
				}
			}
			else if (!String.IsNullOrEmpty(level.settings.demoSettings.demoLevel))
			{
				if (Game.IsDebugBuild)
					UnityEngine.Debug.Log("Add demo level: "+level.settings.demoSettings.demoLevel);
				demoLevel = GameLevels.Instance.GetLevel(level.settings.demoSettings.demoLevel);
				level.settings.demoSettings.demoLevel = null;
			}
			else if (!String.IsNullOrEmpty(level.settings.demoSettings.joinDemo))
			{
				if (Game.IsDebugBuild)
					UnityEngine.Debug.Log("Add join demo: " + level.settings.demoSettings.joinDemo);
				demoLevel = CreateJoinDemo(level, level.settings.demoSettings.joinDemo, level.settings.demoSettings.demoInstructions);
				level.settings.demoSettings.joinDemo = null;
			}
			else
				throw new InvalidOperationException("No demo defined");
			return demoLevel;
		}

		/// <summary>
		/// The join demo takes its sound folder from the level that requested it.
		/// </summary>
		private static GameLevel CreateJoinDemo(GameLevel level, string joinDemo, string instructions)
		{
			GameLevel demoLevel = new GameLevel("JoinDemo");
			demoLevel.settings.trialSettings.soundFolder = level.settings.trialSettings.soundFolder;
			demoLevel.AddContentRawData(joinDemo);
			demoLevel.settings.instructionSettings.instructionSounds = instructions;
			return demoLevel;
		}
	}
}
