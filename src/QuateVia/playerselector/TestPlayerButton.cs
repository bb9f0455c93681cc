/*
 * Forwards a UI click to the assigned PlayerSelector's StartTestPlayer.
 */
using UnityEngine;

namespace QuateVia.playerselector
{
	public class TestPlayerButton : MonoBehaviour
	{
		public PlayerSelector playerSelector;

		public void OnClick()
		{
			playerSelector.StartTestPlayer();
		}
	}
}
