/*
 * Queues three generated clips on the shared SoundEngine and checks the order in which their start
 * and end listeners fire, and the gaps between them in game time: first plays, urgent jumps ahead
 * of second, then second plays after its wait.
 */
using System.Collections.Generic;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class SoundEngineTests
    {
        [Fact]
        public void QueuedSoundsPlayInOrderAndCallTheirListeners()
        {
            PlayerLoop.Reset();
            AudioClip first = AudioClip.Create("first", 22050, 1, 44100, false);   // 0.5 s
            AudioClip second = AudioClip.Create("second", 44100, 1, 44100, false); // 1 s
            AudioClip urgent = AudioClip.Create("urgent", 22050, 1, 44100, false); // 0.5 s
            var events = new List<string>();
            var times = new List<float>();
            // Each listener records its label with the clip's name, and Time.time, so events and
            // times stay index-aligned.
            SoundListener Log(string what) => sound => { events.Add(what + " " + sound.clip.name); times.Add(Time.time); };

            SoundEngine engine = SoundEngine.Instance;
            engine.QueueSound(first, Log("played"), Log("started"));
            engine.QueueSound(second, Log("played"), Log("started"), waitTime: 0.25f);
            Assert.True(engine.IsPlaying());
            PlayerLoop.RunFrame();
            // Queued only after first has started, so its priority puts it ahead of second but not
            // ahead of first.
            engine.QueueSound(urgent, Log("played"), Log("started"), priority: 2); // goes before the waiting one

            Assert.True(PlayerLoop.RunUntil(() => !engine.IsPlaying(), 600));
            Assert.Equal(new[] { "started first", "played first", "started urgent", "played urgent", "started second", "played second" }, events);
            // Listeners fire on frame boundaries, so gaps may be off by up to one and a half
            // frames; with a 0.02 s frame, the clip gap may be 0.47 to 0.53 s.
            float frame = PlayerLoop.FrameDelta * 1.5f;
            Assert.InRange(times[1] - times[0], 0.5f - frame, 0.5f + frame);   // the clip's length
            Assert.InRange(times[4] - times[3], 0.25f - frame, 0.25f + frame); // the wait time
            Assert.InRange(times[5] - times[4], 1f - frame, 1f + frame);
        }
    }
}
