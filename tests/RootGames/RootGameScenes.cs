using System;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.Tests
{
    // What the scenes of the root-folder games hold in common, as the tests build them.
    static class RootGameScenes
    {
        // A game whose scene names a background scene (the scene's flag): when that scene loads additively, it holds
        // one camera and avatar placement.
        public static void WithBackgroundScene(BaseTrialGame game, BackgroundScene background)
        {
            GameRun.Serialized(game, "backgroundScenes", background);
            GameRun.WhenSceneLoads(background.ToString(), scene => new GameObject("ScenePositions").AddComponent<ScenePositions>());
        }
    }
}
