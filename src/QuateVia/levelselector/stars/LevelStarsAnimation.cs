/*
 * Plays the star fill of a level button: it moves itself under the button's stars panel, steps the
 * shown stars from zero to the earned count each secondsPerStar, sounding each filled star, then
 * destroys itself.
 */
using System.Collections;
using UnityEngine;
using QuateVia.Analysis;
using QuateVia.sound;

namespace QuateVia.levelselector.stars
{
    /**
     * Fills the stars of a level button one by one (after the level was played better than before).
     */
    public class LevelStarsAnimation : MonoBehaviour
    {
        public float secondsPerStar = 0.4f;
        public AudioClip starSound;

        public void ShowStarsAnimation(StarsLevelButton levelButton, LevelStars levelStars)
        {
            transform.SetParent(levelButton.starsPanel.transform, false);
            StartCoroutine(AnimateStars(levelButton, levelStars));
        }

        private IEnumerator AnimateStars(StarsLevelButton levelButton, LevelStars levelStars)
        {
            // Starting at zero shows all places empty first; e.g. 2 earned stars show 0, 1, 2,
            // with two sounds, and the object goes one wait after the last.
            for (int stars = 0; stars <= levelStars.stars; ++stars)
            {
                levelButton.ShowStars(new LevelStars { stars = stars, maxStars = levelStars.maxStars });
                if (stars > 0 && starSound != null)
                    SoundEngine.Instance.Play(starSound);
                yield return new WaitForSeconds(secondsPerStar);
            }
            Destroy(gameObject);
        }
    }
}
