using System.Collections;
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// Full screen cover shown while a module loads; fades out when the level is ready.
    /// </summary>
    public class FullScreenLoadAnim : MonoBehaviour
    {
        private const float FadeTime = 0.5f;

        /// <summary>
        /// Called once the fade out has finished.
        /// </summary>
        public DefaultDelegate animDoneListener;

        public void FadeOut()
        {
            StartCoroutine(FadeOutRoutine());
        }

        private IEnumerator FadeOutRoutine()
        {
            CanvasGroup group = GetComponentInChildren<CanvasGroup>();
            float time = 0f;
            // With no CanvasGroup in the children, the fade is skipped, but the listener still
            // fires and the object is destroyed.
            while (group != null && time < FadeTime)
            {
                // Unscaled time keeps the fade running while Time.timeScale is zero.
                time += Time.unscaledDeltaTime;
                group.alpha = 1f - Mathf.Clamp01(time / FadeTime);
                yield return null;
            }

            if (animDoneListener != null)
            {
                animDoneListener();
            }
            Destroy(gameObject);
        }
    }
}
