/*
 * Tints a clicked dialogue answer's background, green for a correct choice and red for a wrong one
 * by default, before the base click handling runs.
 */
using UnityEngine;

namespace QuateVia.ingame.dialoguegame
{
	// Dialogue Item Behaviour
	public class DialogueItemBehaviour : BaseItemBehaviour
	{
		[Header("DialogueItemBehaviour")]
		[SerializeField] Color correctColor = Color.green;
		[SerializeField] Color wrongColor = Color.red;

		protected internal override void CorrectItemClicked(GameObject gameItem)
		{
			// The clicked object must carry a UITrialObject.
			gameItem.GetComponent<UITrialObject>().itemBackground.color = correctColor;
			base.CorrectItemClicked(gameItem);
		}

		protected internal override void WrongItemClicked(GameObject gameItem)
		{
			gameItem.GetComponent<UITrialObject>().itemBackground.color = wrongColor;
			base.WrongItemClicked(gameItem);
		}
	}
}
