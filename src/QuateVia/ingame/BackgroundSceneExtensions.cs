/*
 * Splits a combined BackgroundScene flags value into the individual enum values it contains.
 */
using System;
using System.Collections.Generic;

namespace QuateVia.ingame
{
    public static class BackgroundSceneExtensions
    {
        /// <summary>
        /// Each single scene whose flag is set.
        /// </summary>
        public static List<BackgroundScene> GetFlaggedScenes(this BackgroundScene scenes)
        {
            List<BackgroundScene> result = new List<BackgroundScene>();
            foreach (BackgroundScene scene in Enum.GetValues(typeof(BackgroundScene)))
            {
                // Lists every defined value whose bits are all set in scenes, in Enum.GetValues
                // order, except None. For example, scenes = A | B yields [A, B], and None yields
                // an empty list.
                if (scene != BackgroundScene.None && (scenes & scene) == scene)
                {
                    result.Add(scene);
                }
            }
            return result;
        }
    }
}
