/*
 * Runs a player's logged trials through a set of registered listeners. Each listener first gets
 * OnPlayerDataProcessBegin. Trials are then handed out one at a time, walking the logs and each
 * log's trials from the end of the list backward, until every listener has returned false from
 * OnPlayerDataProcessTrial or the trials run out. Every listener then gets OnPlayerDataProcessEnd,
 * including those that finished early. With no listeners or no logs, none of these callbacks run.
 */
namespace QuateVia.player
{
	public class PlayerDataProcessor
	{
		private System.Collections.Generic.List<IProcessPlayerData> listeners = new System.Collections.Generic.List<IProcessPlayerData>();
		/// <summary>
		/// Reused across calls and reallocated only when there are more listeners than entries.
		/// Every entry is reset to false before each run.
		/// </summary>
		private bool[] listenersDone;

		public PlayerDataProcessor()
		{
		}

		public void AddListener(IProcessPlayerData listener)
		{
			if (listeners.Contains(listener))
			{
				UnityEngine.Debug.LogWarning("Trying to add already existing data processing listener: " + listener.GetType().ToString());
				return;
			}

			listeners.Add(listener);
		}

		public void RemoveListener(IProcessPlayerData listener)
		{
			listeners.Remove(listener);
		}

		public void ProcessPlayerData(Player player)
		{
			if (listeners.Count <= 0)
				return;

			System.Collections.Generic.List<QuateVia.Protobuf.Logging.ProtoMiniLog> logs = player.MiniLogs.miniLogs;
			if (logs == null || logs.Count <= 0)
				return;

			if (player.progressOverview == null)
			{
				player.LoadLocalProgressOverview();
			}

			for (int i = 0; i < listeners.Count; ++i)
			{
				listeners[i].OnPlayerDataProcessBegin(player);
			}

			int listenersLeft = listeners.Count;

			if (listenersDone == null || listenersDone.Length < listenersLeft)
			{
				listenersDone = new bool[listeners.Count];
			}

			for (int i = 0; i < listenersDone.Length; ++i)
			{
				listenersDone[i] = false;
			}

			// Go through all the recorded trials
			for (int l = logs.Count - 1; l >= 0; --l)
			{
				if (listenersLeft <= 0)
					break;

				QuateVia.Protobuf.Logging.ProtoMiniLog log = logs[l];
				for (int t = log.trials.Count - 1; t >= 0; --t)
				{
					QuateVia.Protobuf.Logging.ProtoMiniLogTrial trial = log.trials[t];
					for (int i = 0; i < listeners.Count; ++i)
					{
						if (!listenersDone[i])
						{
							bool done = listeners[i].OnPlayerDataProcessTrial(player, trial);
							// False means this listener wants no more trials. It is marked done
							// and gets no further trials in this run.
							if (!done)
							{
								listenersDone[i] = true;
								--listenersLeft;
							}
						}
					}

					if (listenersLeft <= 0)
						break;
				}
			}

			for (int i = 0; i < listeners.Count; ++i)
			{
				listeners[i].OnPlayerDataProcessEnd(player);
			}
		}
	}
}
