// Stand-in for the "Loom" main-thread dispatcher script: RunAsync runs work on a background thread; actions queued with QueueOnMainThread run on the frame loop's thread in the next frame, after Update.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.StandIn;

public static class Loom
{
    static readonly List<Action> s_Actions = new List<Action>();
    static readonly object s_Lock = new object();
    static bool s_Initialized;

    // Hooks the queue into the frame loop (once); the other calls do it too.
    public static void Initialize()
    {
        lock (s_Lock)
        {
            if (s_Initialized) return;
            s_Initialized = true;
            PlayerLoop.AfterUpdate += RunQueued;
            PlayerLoop.AfterReset += () => { lock (s_Lock) s_Actions.Clear(); };
        }
    }

    public static void QueueOnMainThread(Action action)
    {
        Initialize();
        lock (s_Lock) s_Actions.Add(action);
    }

    // Starts the action on a background thread (what it throws is logged) and returns that thread.
    public static Thread RunAsync(Action a)
    {
        Initialize();
        // One new thread per call with no cap, whereas Loom itself waits while eight of its
        // threads run.
        var thread = new Thread(() =>
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }) { IsBackground = true, Name = "Loom" };
        thread.Start();
        return thread;
    }

    static void RunQueued()
    {
        Action[] actions;
        lock (s_Lock)
        {
            if (s_Actions.Count == 0) return;
            actions = s_Actions.ToArray();
            s_Actions.Clear();
        }
        foreach (var action in actions)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
