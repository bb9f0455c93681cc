/*
 * Plays crowd reactions on the AudioSources attached to this GameObject and switches the mixer
 * between two named snapshots. React gets a source from GetAudioSource and a clip from GetClip,
 * which steps through the clips for correct or wrong answers in order.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudienceReactions : MonoBehaviour {

    public AudioClip[] gasps;
    public AudioClip[] oohs;

    int gaspCounter = 0;
    int oohCounter;

    public AudioMixer mixer;

    AudioSource[] audioSources;

    void Awake()
    {
        // The array is collected once, so sources added to the GameObject after Awake are not
        // used.
        audioSources = GetComponents<AudioSource>();
    }

    public void SwitchMixerSnapshot(bool introSnapshot)
    {
        // The Intro snapshot applies at once (0 s), while returning to Default blends over 1
        // second.
        if (introSnapshot)
        {
            mixer.FindSnapshot("Intro").TransitionTo(0f);
        }
        else
        {
            mixer.FindSnapshot("Default").TransitionTo(1f);
        }

    }

    public void React(bool correct)
    {
        AudioSource source = GetAudioSource();
        if (source.isPlaying)
            source.Stop();
        source.clip = GetClip(correct);
        source.Play();
    }

    private AudioClip GetClip(bool correct)
    {
        if (correct)
        {
            // The clips play round-robin: with three clips the order is 0, 1, 2, 0 and so on. The
            // counter wraps before indexing, so it also recovers if the array shrinks.
            if (oohCounter >= oohs.Length) oohCounter = 0;
            return oohs[oohCounter++];
        }
        else
        {
            if (gaspCounter >= gasps.Length) gaspCounter = 0;
            return gasps[gaspCounter++];
        }
    }

    internal AudioSource GetAudioSource()
    {
        AudioSource source = null;
        // The first idle source is taken. If all are playing, the one furthest into its clip
        // (largest time) is chosen, and React then stops and reuses it.
        foreach (AudioSource src in audioSources)
        {
            if (!src.isPlaying)
            {
                source = src;
                break;
            }
            else if (source == null)
            {
                source = src;
            }
            else if (src.time > source.time)
            {
                source = src;
            }
        }
        return source;
    }
}
