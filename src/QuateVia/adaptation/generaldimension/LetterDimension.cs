/*
 * Builds a letter dimension from text, with no lower dimension. loadContent parses the text: it
 * skips blank lines and lines starting with "#", and reads an optional "| forbidden ..." list that
 * is lowercased and shared by every item on its line. Each whitespace-separated item becomes a
 * ContentData, and duplicates are dropped with a log message. The parsed lists are cached by
 * contentName in GeneralDimension.difficultyAdjustedContents.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using QuateVia.ingame;
using QuateVia.adaptation.dimension;
using QuateVia.player;

namespace QuateVia.adaptation.generaldimension
{
    public class LetterDimension : GeneralDimension
    {
		public LetterDimension(ContentType contentType, string dimensionName, string contentData, string contentName, RequirementType requirementType, DistractorGenerator distractorGenerator, int howManyTargetsForHard, bool onlyHard, TargetSelector targetSelector)
            //Letter-dimension does not have a lower dimension, hence null is passed as lowerDimension.
			: base(contentType, dimensionName, requirementType, null, distractorGenerator, howManyTargetsForHard, onlyHard, targetSelector)
        {
            difficultyAdjustedContent = loadContent(contentData, contentName);
        }

		public static List<ContentData> loadContent(string contentData, string contentName)
		{
			List<ContentData> content = new List<ContentData>();
			using(System.IO.TextReader reader = new System.IO.StringReader(contentData))
			{
				// A non-empty cached list is returned as it is, and the given text is ignored. A
				// null name bypasses the cache.
				if (contentName != null && GeneralDimension.difficultyAdjustedContents.ContainsKey(contentName))
					content = GeneralDimension.difficultyAdjustedContents[contentName];
				else
					content = new List<ContentData>();

				if (content.Count > 0)
					return content;

				string line;
				List<string> usedItems = new List<string>();

                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                        continue;
                    List<string> forbiddenDistractors = null;
                    // Example: "a b | C d" gives items a and b, each with forbidden distractors
                    // [c, d]. Text after a second "|" is ignored.
                    if (line.Contains("|"))
                    {
                        string[] split = line.Split('|');
                        line = split[0].Trim();
						string[] forbiddenSplit = split[1].Trim().Split(' ');
						forbiddenDistractors = new List<string>(forbiddenSplit.Length);
						foreach (string forbidden in forbiddenSplit)
						{
                            if (forbidden.Trim().Length > 0)
								forbiddenDistractors.Add(forbidden.Trim().ToLower());
						}
                    }
                    // Collapsing runs of whitespace, tabs included, to a single space keeps
                    // Split(' ') from producing empty items.
                    line = Regex.Replace(line, "\\s+", " ");

                    string[] items = line.Split(' ');
                    for (int i = 0; i < items.Length; i++){
						// Duplicates are matched with exact case across the whole text.
						if (usedItems.Contains(items[i])) {
							Debug.Log("Duplicate item " + items[i]);
							continue;
						}
						usedItems.Add(items[i]);
                        ContentData cd = new ContentData();
						cd.content = items[i];
						cd.forbiddenDistractors = forbiddenDistractors;
                        content.Add(cd);
                    }
		        }

				// Debug builds check sounds. Each instance without a sound is logged, followed by
				// a line listing the content and the instances that do have sounds. Items with no
				// instances are checked by their content.
				if (QuateVia.Game.IsDebugBuild)
				{
					foreach(ContentData contentDataItem in content)
					{
						List<string> hashes = new List<string>();
						bool isMissing = false;
						if (contentDataItem.instances.Count > 0)
						{
							for (int i = 0; i < contentDataItem.instances.Count; i++)
							{
								string item = contentDataItem.instances[i];
								QuateVia.sound.RandomSound itemWordSound = TrialItem.FindItemSound(item);
	                            if (itemWordSound == null)
								{
									Debug.Log(item + " is missing sound.");
									isMissing = true;
								}
								else
								{
									hashes.Add(item);
		                        }
	                        }
						}
						else
						{
						    QuateVia.sound.RandomSound itemWordSound = TrialItem.FindItemSound(contentDataItem.content);
	                        if (itemWordSound == null)
							{
								Debug.Log(contentDataItem.content + " is missing sound.");
							}
						}

						if (isMissing)
						{
							System.Text.StringBuilder builder = new System.Text.StringBuilder();
							builder.Append("Here's a replacement for you:");
							builder.Append(contentDataItem.content);
							for (int i = 0; i < hashes.Count; i++)
							{
								builder.Append(" ");
								builder.Append(hashes[i]);
							}
							Debug.Log(builder);
						}
					}
				}

				// An empty result is stored too. Because only a non-empty cached list
				// short-circuits, a later call parses the text again.
				if (contentName != null)
					GeneralDimension.difficultyAdjustedContents[contentName] = content;
			}
			return content;
		}
    }
}
