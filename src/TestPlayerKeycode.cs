/*
 * While Ekapeli.CheatsEnabled is set, either Ctrl key plus T starts a test player through the
 * PlayerSelector module.
 */
using UnityEngine;
using QuateVia;

public class TestPlayerKeycode : MonoBehaviour
{
	private void Update()
	{
		bool cheatsActive = Ekapeli.CheatsEnabled;
		if (cheatsActive)
		{
			if (GInput.GetKey(KeyCode.LeftControl) || GInput.GetKey(KeyCode.RightControl))
			{
				if (GInput.GetKeyDown(KeyCode.T))
				{
					GameModule.FindModule<QuateVia.playerselector.PlayerSelector>().StartTestPlayer();
				}
			}
		}
	}
}
