// The stand-in's own frame loop (what the Unity player does each frame): Start, FixedUpdate, Update, coroutines, LateUpdate, OnGUI, end of frame, destruction and scene loads; plus world reset, build scene list, quit and pause.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class PlayerLoop
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static double s_LastWall = -1;
        static bool s_InFrame;

        // Seconds of unscaled time each frame advances by (default 1/60), unless WallClock is set.
        public static float FrameDelta { get; set; } = 1f / 60f;
        // When true, frames advance by the real time elapsed since the previous frame (the host's interactive mode).
        public static bool WallClock { get; set; }
        // The scenes "in the build settings"; when empty, any scene name can be loaded.
        public static List<string> BuildScenes { get; } = new List<string>();
        // Echo Debug.Log* lines to the console (Application.logMessageReceived is raised either way).
        public static bool EchoLog { get; set; } = true;
        public static bool QuitRequested { get; internal set; }
        public static bool InFrame => s_InFrame;
        // Per-frame work of stand-ins that are no scene object (Loom's main-thread queue), run after Update; and their clean-up on Reset.
        internal static event Action AfterUpdate;
        internal static event Action AfterReset;

        // Runs one frame. Returns false once Application.Quit has been called.
        public static bool RunFrame()
        {
            if (QuitRequested) return false;
            s_InFrame = true;
            try
            {
                World.FlushDestroys();
                SceneManager.ProcessPending();

                float unscaled = FrameDelta;
                double now = s_Clock.Elapsed.TotalSeconds;
                if (WallClock) { unscaled = s_LastWall < 0 ? FrameDelta : (float)Math.Max(0.0, now - s_LastWall); s_LastWall = now; }
                Time.Advance(unscaled, WallClock ? (float)now : Time.realtimeSinceStartup + unscaled);
                Input.BeginFrame();

                RunStarts();
                while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
                {
                    Time.fixedTime += Time.fixedDeltaTime;
                    Time.s_InFixedStep = true;
                    World.Broadcast("FixedUpdate", b => b.m_Started && b.m_Enabled);
                    Coroutines.Resume(fixedStep: true);
                    Time.s_InFixedStep = false;
                }
                RunStarts();
                World.Broadcast("Update", b => b.m_Started && b.m_Enabled);
                AfterUpdate?.Invoke();
                Coroutines.Resume();
                World.FlushDestroys();
                World.Broadcast("LateUpdate", b => b.m_Started && b.m_Enabled);
                AudioSource.UpdateAll();
                Animator.ConsumeTriggers();
                GUI.RunOnGUI();
                Coroutines.Resume(endOfFrame: true);
                World.FlushDestroys();
                SceneManager.ProcessPending();
                Input.EndFrame();
                if (Application.s_QuitPending) FinishQuit();
            }
            finally { s_InFrame = false; }
            return !QuitRequested;
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                foreach (var b in World.s_Behaviours.ToArray())
                {
                    if (b.m_Started || !b.m_Awoken || !b.m_Enabled || b.m_Destroyed || !b.m_GameObject.IsLive) continue;
                    b.m_Started = true;
                    any = true;
                    World.Call(b, "Start");
                }
                if (!any) break;
            }
        }

        // Runs the given number of frames (fewer if the game quits); returns the number run.
        public static int Run(int frames)
        {
            int n = 0;
            while (n < frames && RunFrame()) n++;
            return n;
        }

        // Runs frames until the given seconds of unscaled game time have passed.
        public static int RunSeconds(float seconds)
        {
            float end = Time.unscaledTime + seconds;
            int n = 0;
            while (Time.unscaledTime < end - 1e-6f && RunFrame())
            {
                n++;
                if (WallClock) System.Threading.Thread.Sleep(Math.Max(0, (int)(1000f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60)) - 1));
            }
            return n;
        }

        // Runs frames until the condition holds (checked before each frame) or maxFrames have run; returns whether it held.
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                if (!RunFrame()) return condition();
            }
            return condition();
        }

        // Sends OnApplicationPause(paused) / OnApplicationFocus(focused) to the live behaviours, as the player does on pause and focus changes.
        public static void SendApplicationPause(bool paused) => World.BroadcastWithArg("OnApplicationPause", paused);
        public static void SendApplicationFocus(bool focused) => World.BroadcastWithArg("OnApplicationFocus", focused);

        internal static void FinishQuit()
        {
            Application.s_QuitPending = false;
            Application.RaiseQuitting();
            World.Broadcast("OnApplicationQuit", b => true);
            QuitRequested = true;
            World.DestroyAll(); // the player unloads everything on quit (OnDisable, OnDestroy)
        }

        // Destroys every object and resets time, scenes, input, coroutines and the quit flag, so a new run starts from nothing.
        // firstScene names the scene that is active afterwards (default: the first build scene, or "Main").
        public static void Reset(string firstScene = null)
        {
            Coroutines.Clear();
            World.DestroyAll();
            Coroutines.Clear();
            SceneManager.Reset(firstScene);
            Time.Reset();
            Input.Reset();
            AudioSource.Reset();
            Resources.ClearCache();
            EventSystems.EventSystem.current = null;
            SceneManager.ClearListeners();
            Application.ResetState();
            QuitRequested = false;
            s_LastWall = s_Clock.Elapsed.TotalSeconds;
            AfterReset?.Invoke();
        }
    }
}
