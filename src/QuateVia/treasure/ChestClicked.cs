/*
 * Handles a chest click by calling SetClickable(false), then sends GiveCards up the hierarchy;
 * TreasureContents holds card settings.
 */
using UnityEngine;


namespace QuateVia.treasure
{
	public class ChestClicked : MonoBehaviour
	{
		public void OnClick ()
		{
			gameObject.SetClickable (false);
			gameObject.SendMessageUpwards ("GiveCards");
		}
	}

	[System.Serializable]
	public class TreasureContents
	{
		public Card[] predeterminedCards;
		public int totalCards;
	}
}
