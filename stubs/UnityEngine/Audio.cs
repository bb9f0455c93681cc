// Stand-in for UnityEngine's audio: AudioClip (WAV files read for length and samples), AudioSource (plays in game time: isPlaying until the clip's length has passed), AudioListener and the AudioMixer; nothing is heard.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] m_Data;

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>
        /// The stream flag is ignored here, whereas in Unity it makes a streamed clip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = Math.Max(1, channels), frequency = frequency, m_Data = new float[lengthSamples * Math.Max(1, channels)] };

        public bool GetData(float[] data, int offsetSamples)
        {
            m_Data ??= new float[samples * channels];
            for (int i = 0; i < data.Length; i++)
            {
                int j = offsetSamples * channels + i;
                data[i] = j < m_Data.Length ? m_Data[j] : 0f;
            }
            return true;
        }

        // A silent clip of the given length (used for missing sound files).
        internal static AudioClip Silent(string name, float seconds) => Create(name, (int)(seconds * 44100), 1, 44100, false);

        // Reads a PCM WAV file (8/16/32-bit); other formats give a silent clip of unknown (1 s) length.
        internal static AudioClip FromFile(string name, byte[] bytes)
        {
            try
            {
                if (bytes.Length > 44 && bytes[0] == 'R' && bytes[1] == 'I' && bytes[8] == 'W')
                {
                    int pos = 12, ch = 1, rate = 44100, bits = 16;
                    while (pos + 8 <= bytes.Length)
                    {
                        string id = System.Text.Encoding.ASCII.GetString(bytes, pos, 4);
                        int size = BitConverter.ToInt32(bytes, pos + 4);
                        if (id == "fmt ") { ch = BitConverter.ToInt16(bytes, pos + 10); rate = BitConverter.ToInt32(bytes, pos + 12); bits = BitConverter.ToInt16(bytes, pos + 22); }
                        else if (id == "data")
                        {
                            int bytesPer = bits / 8, count = Math.Min(size, bytes.Length - pos - 8) / bytesPer;
                            var data = new float[count];
                            for (int i = 0; i < count; i++)
                            {
                                int o = pos + 8 + i * bytesPer;
                                data[i] = bits == 8 ? (bytes[o] - 128) / 128f : bits == 16 ? BitConverter.ToInt16(bytes, o) / 32768f : BitConverter.ToInt32(bytes, o) / 2147483648f;
                            }
                            return new AudioClip { name = name, channels = Math.Max(1, ch), frequency = rate, samples = count / Math.Max(1, ch), m_Data = data };
                        }
                        pos += 8 + size + (size & 1);
                    }
                }
            }
            catch (Exception e) { Debug.LogWarning("AudioClip " + name + ": " + e.Message); }
            return Silent(name, 1f);
        }
    }

    public sealed class AudioSource : Behaviour
    {
        static readonly List<AudioSource> s_Playing = new List<AudioSource>();
        float m_Position;      // seconds into the clip
        bool m_Playing, m_Paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => m_Playing && !m_Paused;
        public float time { get => m_Position; set => m_Position = Math.Max(0f, value); }

        public void Play() { m_Position = 0f; m_Playing = clip != null; m_Paused = false; Track(); }
        /// <summary>
        /// The delay is ignored and playback starts at once, whereas Unity waits the given number
        /// of samples.
        /// </summary>
        public void Play(ulong delay) => Play();
        /// <summary>
        /// Empty in this stub, whereas Unity plays the clip once alongside whatever the source
        /// already plays.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { m_Playing = false; m_Paused = false; m_Position = 0f; }
        public void Pause() => m_Paused = true;

        void Track() { if (m_Playing && !s_Playing.Contains(this)) s_Playing.Add(this); }

        // Advances every playing source by the frame's game time (scaled by pitch); the frame loop calls this.
        internal static void UpdateAll()
        {
            for (int i = s_Playing.Count - 1; i >= 0; i--)
            {
                var s = s_Playing[i];
                if (s.m_Destroyed || !s.m_Playing || s.clip == null) { s.m_Playing = false; s_Playing.RemoveAt(i); continue; }
                if (s.m_Paused) continue;
                // Time.deltaTime follows Time.timeScale, so a slowed or paused game slows or stops
                // playback here, while Unity's audio ignores timeScale. A negative pitch also runs
                // forwards here, though Unity plays it backwards.
                s.m_Position += Time.deltaTime * Math.Abs(s.pitch);
                float len = s.clip.length;
                if (s.m_Position < len) continue;
                if (s.loop && len > 0f) s.m_Position %= len;
                else { s.m_Playing = false; s.m_Position = 0f; s_Playing.RemoveAt(i); }
            }
        }

        internal static void Reset() => s_Playing.Clear();
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Params = new Dictionary<string, float>();
        /// <summary>
        /// Always true here, whereas Unity returns false when no exposed parameter has that name.
        /// </summary>
        public bool SetFloat(string name, float value) { m_Params[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_Params.TryGetValue(name, out value);
        public AudioMixerSnapshot FindSnapshot(string name) => new AudioMixerSnapshot { name = name, audioMixer = this };
        AudioMixerGroup m_Master;
        // A mixer has its Master group; the groups whose path starts with the given one.
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => "Master".StartsWith(subPath ?? "", StringComparison.Ordinal)
            ? new[] { m_Master ??= new AudioMixerGroup(this) { name = "Master" } } : new AudioMixerGroup[0];
    }

    public class AudioMixerGroup : Object
    {
        AudioMixer m_Mixer;
        public AudioMixerGroup() { }
        internal AudioMixerGroup(AudioMixer mixer) { m_Mixer = mixer; }
        public AudioMixer audioMixer => m_Mixer ??= new AudioMixer { name = name };
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; internal set; }
        // Mixing is not rebuilt: the transition is accepted.
        public void TransitionTo(float timeToReach) { }
    }
}
