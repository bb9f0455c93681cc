/*
 * Plays the digging minigame's sounds through the shared SoundEngine. The diamond, clank and
 * footstep sounds are one-shots. Two coroutines each hold a looping clip for a given number of
 * seconds and then stop it. The dirt loop rotates through its clips and re-randomizes pitch at
 * random intervals.
 */
using QuateVia.sound;
using System.Collections;
using UnityEngine;

namespace QuateVia.ingame.digging
{
    public class DiggingGameSounds : MonoBehaviour
    {
        [SerializeField] private AudioClip shovelClong;
        [SerializeField] private AudioClip diamondFound;
        [SerializeField] private AudioClip[] digSounds;
        [SerializeField] private float digPitchMin = 0.5f;
        [SerializeField] private float digPitchMax = 1.2f;
        [SerializeField] private float digPitchChangeIntervalMin = 0.1f;
        [SerializeField] private float digPitchChangeIntervalMax = 0.3f;

        [SerializeField] private AudioClip[] footStepSounds;

        /// <summary>
        /// Advances on each dirt-digging call so that successive digs pick different clips.
        /// </summary>
        private int diggingSoundCounter;
        
        public void PlayDiamondFoundMusic()
        {
            SoundEngine.Instance.Play(diamondFound, 0.75f);
        }

        public void PlayFootstepSound(int stepId)
        {
            // The modulo wraps ids past the array end: stepId 5 with 3 clips plays clip 2.
            AudioClip footStepSound = footStepSounds[stepId % footStepSounds.Length];
            SoundEngine.Instance.Play(footStepSound, 0.5f);
        }

        public IEnumerator PlayDirtDiggingSound(float soundDuration)
        {
            // The post-increment rotates clips: the first call uses clip 0, the next uses clip 1,
            // and so on, wrapping around.
            PlayingSound diggingSound = SoundEngine.Instance.PlayLoop(digSounds[diggingSoundCounter++ % digSounds.Length], 0.3f);
            float pitchChangeTimer = Random.Range(digPitchChangeIntervalMin, digPitchChangeIntervalMax);
            float startingTime = Time.time;
            // A do-while loop waits at least one frame even when soundDuration is 0.
            do
            {
                yield return null;
                pitchChangeTimer -= Time.deltaTime;
                

                // Each time the timer runs out, a new pitch and a new interval are drawn, so the
                // pitch wobbles irregularly.
                if (pitchChangeTimer <= 0)
                {
                    diggingSound.pitch = Random.Range(digPitchMin, digPitchMax);
                    pitchChangeTimer = Random.Range(digPitchChangeIntervalMin, digPitchChangeIntervalMax);
                }
            } 
            while (Time.time - startingTime < soundDuration);
            // The loop only stops here, when the coroutine runs to its end.
            diggingSound.Stop();
        }

        public void PlayClankSound()
        {
            SoundEngine.Instance.Play(shovelClong, 0.25f, 1.2f);
        }

        public IEnumerator PlayRockDiggingSound(float soundDuration)
        {
            // Loops the clank clip at the same volume and pitch as PlayClankSound for the
            // duration.
            PlayingSound rockDiggingSound = SoundEngine.Instance.PlayLoop(shovelClong, 0.25f, 1.2f);
            yield return new WaitForSeconds(soundDuration);
            rockDiggingSound.Stop();
        }
    }
}
