/*
 * Menu that shows level instruction text and, when clips are given, plays them through the shared
 * sound engine with a replay button and an animated speaker icon. ShowInstructions sets up text
 * and sound state and starts playback. Replay stops all sound, queues the clips again and switches
 * the speaker to its playing state. When playback finishes, Stop returns the speaker to its silent
 * state. Hiding the menu stops sound, calls finishedListener and returns to the previous menu,
 * unless the game has exited.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using QuateVia.sound;

namespace QuateVia.ingame
{
    public class LevelInstructions : BaseMenu
    {
        public TextMeshProUGUI tmpObj;
        private QuateVia.sound.BaseSoundEngine soundEngine;
        private IList<AudioClip> instructionSounds;
        private SoundListener playedListener;
        public GameObject replayButton;
        public GameObject smallSpeakerIcon;
        private Animator speakerAnimator;
        public DefaultDelegate finishedListener;

        private int noSoundID;
        private int soundPlayingID;

        private void Start()
        {
            // Cache animator property IDs
            noSoundID = Animator.StringToHash("NoSound");
            soundPlayingID = Animator.StringToHash("SoundPlaying");
        }

        public void ShowInstructions(string text, IList<AudioClip> instructions)
        {
            if (text != null)
            {
                tmpObj.gameObject.SetActive(true);
                tmpObj.text = text;
            }
            else
            {
                // Null text hides the label.
                tmpObj.gameObject.SetActive(false);
            }
            // Only if sound instructions are given
            if (instructions != null && instructions.Count > 0)
            {
                playedListener = sound =>
                {
                    Stop();
                };
                instructionSounds = instructions;
                soundEngine = QuateVia.sound.SoundEngine.Instance;
                replayButton.SetActive(true);
                smallSpeakerIcon.SetActive(true);
                speakerAnimator = smallSpeakerIcon.GetComponent<Animator>();
                Replay();
            }
            else
            {
                // Clearing these makes Stop and Replay do nothing for text-only instructions.
                soundEngine = null;
                speakerAnimator = null;
                replayButton.SetActive(false);
                smallSpeakerIcon.SetActive(false);
            }
        }

        private void Stop()
        {
            if (soundEngine != null)
            {
                // Stops every sound on the shared engine, not only the instruction clips.
                soundEngine.StopAllSounds(false);
            }
            if (speakerAnimator != null)
            {
                speakerAnimator.CrossFade(noSoundID, 0);
            }
        }

        public void Replay()
        {
            // A replay always starts from the first clip: current sound is stopped, then the whole
            // list is queued again.
            Stop();
            if (soundEngine != null)
            {
                soundEngine.QueueSounds(instructionSounds, playedListener, null);
            }
            if (speakerAnimator != null)
            {
                speakerAnimator.CrossFade(soundPlayingID, 0);
            }
        }

        internal override void OnHideMenu()
        {
            // Once the game has exited, hiding does nothing: no stop, no callback and no menu
            // change.
            if (!Game.Exited)
            {
                Stop();
                if (finishedListener != null)
                {
                    // finishedListener runs before the menu goes back.
                    finishedListener.Invoke();
                }
                BackToPreviousMenu();
            }
        }
    }
}
