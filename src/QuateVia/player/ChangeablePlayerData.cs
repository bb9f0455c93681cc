/*
 * Base for saveable player data: subclasses supply serialization and writing to disk, and call
 * Changed after any modification. Changed first notifies ProgressChangeEvent subscribers with the
 * change's importance, then hands the object to PlayerDataSaver. Subscriptions are added through
 * DelegateHelper.RegisterEvent.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using QuateVia.user;

namespace QuateVia.player
{
	public abstract class ChangeablePlayerData : ISaveablePlayerData
	{
		public delegate void ProgressChangeEventType(DataChangeImportance importance);
		private ProgressChangeEventType _progressChangeEvent;
		public event ProgressChangeEventType ProgressChangeEvent
		{
			add { _progressChangeEvent = (ProgressChangeEventType) DelegateHelper.RegisterEvent(_progressChangeEvent, value); }
			remove { _progressChangeEvent -= value; }
		}
		
		public abstract void SaveToDisk(byte[] data);
		
		public abstract byte[] Serialize();
		
		public virtual long PlayerID { get; set; }

		/// <summary>
		/// Listeners run before the saver receives the data. If either is missing, only a warning
		/// is logged and the change is not submitted for saving. Importance defaults to Normal.
		/// </summary>
		protected virtual void Changed([Optional][DefaultParameterValue(DataChangeImportance.Normal)] DataChangeImportance importance)
		{
			if (_progressChangeEvent != null)
			{
				_progressChangeEvent(importance);
			}
			else
			{
				Debug.LogWarning("No listeners for data change event - should be at least Player");
			}
			if (PlayerDataSaver.Instance != null)
			{
				PlayerDataSaver.Instance.SubmitChangedData(this, importance);
			}
			else
			{
				Debug.LogWarning("No PlayerDataSaver instance!");
			}
		}

		public Player GetPlayer()
		{
			// Looks up the player with this ID in whichever user is current when called.
			return UserHandler.Instance.CurrentUser.GetPlayer(this.PlayerID);
		}

	}
}
