/*
 * Automates the player selection screen. Each enable starts a coroutine that waits one second and
 * then waits for PlayerSelector loading to finish. It then either scrolls to and selects the
 * visible player named selectPlayerName, or presses the new-player button. When more than 50
 * players are visible, it first deletes the oldest profiles whose object names follow the robot
 * naming pattern. Disabling the component stops the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;
using System;
using System.Linq;
using QuateVia.player;

namespace QuateVia.playerselector
{
	public class PlayerSelectorRobot : Robot
	{
		/// <summary>
		/// A null, empty or unmatched name leads to a new player being created.
		/// </summary>
		public static string selectPlayerName;

		private Coroutine robotRoutine;
		[SerializeField] private PlayerSelector module;
		[SerializeField] private NewPlayerButton newPlayerButton;

		public override void Awake()
		{
			base.Awake();
			if (module == null)
			{
				module = GameModule.FindModule<PlayerSelector>();
			}

			if (newPlayerButton == null)
			{
				newPlayerButton = FindObjectOfType<NewPlayerButton>();
			}
		}
		
		private IEnumerator RunRobot(float delay = 0)
		{
			if (delay > 0)
			{
				yield return new WaitForSeconds(delay);
			}
				
			while (PlayerSelector.loadingStatus != LoadingStatus.Loaded)
			{
                yield return null;
            }

			int playerIndex = -1;
			SelectablePlayer selectedPlayer = null;
			if (!string.IsNullOrEmpty(selectPlayerName))
			{
                // Stops at the first name match; its index is also the scroll target.
                for (int i = 0; i < module.visibleSelectablePlayers.Count; i++)
                {
                    var player = module.visibleSelectablePlayers[i];
					if (player.PlayerData.playerName == selectPlayerName)
					{
						playerIndex = i;
						selectedPlayer = player;
						break;
					}
                }
            }
			if (playerIndex < 0)
			{
				// Select nothing, new player is made
				if (module.visibleSelectablePlayers.Count > 50)
				{
					// Delete old robot player
					int deleteCount = Math.Max(module.visibleSelectablePlayers.Count - 50, 5);
					Debug.LogWarning("Too many profiles created! Deleting old ones (" + deleteCount + ")");
					DeleteOldRobotProfiles(deleteCount);
				}

				newPlayerButton.OnClick();
			}
			else
			{
				// Select the correct player
				module.autoScroll.ScrollToTarget(playerIndex);
				// The same wait object is reused while the scroll settles, plus one more 0.1 s
				// before selecting.
				var wait = new WaitForSeconds(0.1f);
				while (!module.autoScroll.Stopped)
				{
					yield return wait;
				}

				yield return wait;

				// Select the player
				module.PlayerSelected(selectedPlayer);
			}
			
			// Clearing the handle tells OnDisable and OnEnable there is nothing to stop.
			robotRoutine = null;
		}


		private void DeleteOldRobotProfiles(int deleteCount)
		{
			// Parse the time and sort the items based on that
			Dictionary<long, SelectablePlayer> idList = new Dictionary<long, SelectablePlayer>();
            foreach (var sp in module.visibleSelectablePlayers)
            {
                // This matches the GameObject name, not playerName: "Robot_", a four-digit year,
                // month and day in one of three digit layouts, "_", then a digit run.
                Regex regex = new Regex(@"Robot_(?<year>\d{4})(?:(?:(?<month>1[12])(?<day>\d{1,2}))|(?:(?<month>\d)(?<day>\d{1,2}))|(?:(?<month>\d{2})(?<day>\d{2})))_(?<time>\d+)", RegexOptions.IgnoreCase);
                Match match = regex.Match(sp.name);
                if (match.Success)
                {
                    long time;

                    try
                    {
	                    long year = long.Parse(match.Groups["year"].Value);
	                    long month = long.Parse(match.Groups["month"].Value);
	                    long day = long.Parse(match.Groups["day"].Value);
	                    long timeWithinDay = long.Parse(match.Groups["time"].Value);
	                    // This packs year, month, day and time into one number, so ascending keys
	                    // run oldest first as long as the time part fits in six digits.
	                    time = (((year * 100 + month) * 100 + day) * 1000000) + timeWithinDay;
                    }
                    catch (Exception e)
            		{
                        Debug.LogError(string.Format("Failed to parse robot name: {0} - {1}", match.Groups[0], e));
                        string groups = "Groups:";
                        for (int i = 0; i < match.Groups.Count; ++i)
                        {
	                        groups += "\n- " + i + " - " + match.Groups[i].Value;
                        }
                        Debug.Log(groups);
                        continue;
                    }
                    
                    // Two names that give the same key make Add throw outside the try, which ends
                    // the method.
                    idList.Add(time, sp);
                }
            }

            Debug.Log("Found " + idList.Count + " robot players for deleting.");
            // Deletes the lowest keys first, but never more than were parsed.
            var keys = idList.Keys.OrderBy(x => x).ToList();
            for (int i = 0; i < Mathf.Min(deleteCount, keys.Count); ++i)
            {
                SelectablePlayer p = idList[keys[i]];
	            PlayerHandler.DeletePlayer(p.PlayerData);
            }
		}
		
		void OnDisable()
		{
			if (robotRoutine != null)
			{
				StopCoroutine(robotRoutine);
			}
			robotRoutine = null;
		}

		void OnEnable()
		{
			if (robotRoutine != null)
			{
				StopCoroutine(robotRoutine);
			}
			// Re-enabling restarts the robot from the beginning, including the one-second delay.
			robotRoutine = StartCoroutine(RunRobot(1f));
		}
	}
}
