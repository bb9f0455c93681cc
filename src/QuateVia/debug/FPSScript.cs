using UnityEngine;

namespace Quatevia.debug {
	/// <summary>
	/// Measures frames per second over half-second intervals; sets fpsStr and updated when a new value is ready.
	/// </summary>
	public class FPSScript : MonoBehaviour {
		private const float INTERVAL = 0.5f;

		public bool updated;
		public string fpsStr = string.Empty;

		private int frames;
		private float elapsed;

		void Update() {
			frames++;
			// Unscaled time keeps the reading independent of Time.timeScale. Example: 31 frames in
			// 0.52 s gives "59.6".
			elapsed += Time.unscaledDeltaTime;
			if (elapsed >= INTERVAL) {
				fpsStr = (frames / elapsed).ToString("F1");
				updated = true;
				frames = 0;
				elapsed = 0f;
			}
		}
	}
}
