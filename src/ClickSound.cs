/*
 * Lets a UI event play the shared click sound effect.
 */
using QuateVia.sound;
using UnityEngine;

public class ClickSound : MonoBehaviour
{
    public void PlayClickSound()
    {
        SoundEngine.Instance.PlayClickEffect();
    }
}
