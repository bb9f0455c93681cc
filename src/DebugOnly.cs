using UnityEngine;
using QuateVia;

///For Game objects that are only active in debug mode
public class DebugOnly : MonoBehaviour {

	public bool cheatToo = false;

	public virtual void OnEnable () {
		// Outside debug builds, survives only when cheatToo and Ekapeli.CheatsEnabled both hold.
		if (!Game.IsDebugBuild) {
			if (!cheatToo || !Ekapeli.CheatsEnabled)
				gameObject.SetActive(false);
		}
	}

}
