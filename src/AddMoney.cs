/*
 * Adds deltaCoinCount coins to the current player whenever Left Ctrl, Left Shift and L are pressed
 * together.
 */
using UnityEngine;
using QuateVia;

public class AddMoney : MonoBehaviour
{
	public int deltaCoinCount = 100;

	void Awake()
	{
		// The object deactivates itself on wake, so Update only runs after something reactivates
		// it.
		gameObject.SetActive(false);
	}

	void Update()
	{
		if (GInput.GetKey(KeyCode.LeftControl) && GInput.GetKey(KeyCode.LeftShift))
		{
			if (GInput.GetKeyDown(KeyCode.L))
			{
				QuateVia.player.PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(deltaCoinCount);
			}
		}
	}
}
