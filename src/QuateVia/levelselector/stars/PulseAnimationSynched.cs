/*
 * Scales a set of transforms together by one sine wave, each relative to the scale it had when
 * added; Clear restores those scales and empties the set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelselector.stars
{
    /**
     * Pulses the scale of all its targets in the same rhythm.
     */
    public class PulseAnimationSynched : MonoBehaviour
    {
        public float amplitude = 0.1f;
        public float pulsesPerSecond = 1f;

        private List<Transform> targets = new List<Transform>();
        /// <summary>
        /// Parallel to targets: index i holds the scale of targets[i], so both lists change
        /// together.
        /// </summary>
        private List<Vector3> originalScales = new List<Vector3>();

        public void AddTarget(Transform target)
        {
            // A repeat add is ignored so a mid-pulse scale is never saved as the original.
            if (targets.Contains(target))
                return;

            targets.Add(target);
            originalScales.Add(target.localScale);
        }

        /** Stops pulsing all targets and returns them to their original scale. */
        public void Clear()
        {
            for (int i = 0; i < targets.Count; ++i)
            {
                if (targets[i] != null)
                    targets[i].localScale = originalScales[i];
            }
            targets.Clear();
            originalScales.Clear();
        }

        void Update()
        {
            // One factor per frame from Time.time keeps all targets in phase; amplitude 0.1 swings
            // it between 0.9 and 1.1.
            float scale = 1f + amplitude * Mathf.Sin(Time.time * pulsesPerSecond * 2f * Mathf.PI);
            for (int i = 0; i < targets.Count; ++i)
            {
                if (targets[i] != null)
                    targets[i].localScale = originalScales[i] * scale;
            }
        }
    }
}
