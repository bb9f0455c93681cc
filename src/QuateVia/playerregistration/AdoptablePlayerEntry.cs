using UnityEngine;
using UnityEngine.UI;
using QuateVia.player;
using TMPro;

namespace QuateVia.playerregistration
{
	/// <summary>
	/// One selectable player in the player registration menus.
	/// </summary>
	public class AdoptablePlayerEntry : MonoBehaviour
	{
		public Toggle toggle;
		public TextMeshProUGUI nameText;

		/// <summary>
		/// ID of the player when it was given to the entry (a registered player gets a new ID).
		/// </summary>
		public long playerID { get; private set; }

		private Player _player;

		public Player player
		{
			get { return _player; }
			// The value must not be null. playerID is captured here and keeps the old ID after
			// registration, so callbacks can match it against oldPlayerID.
			set
			{
				_player = value;
				playerID = value.playerID;
				nameText.text = value.playerName;
			}
		}
	}
}
