/*
 * Moves the wisp each frame toward a goal: a set override position, or else a point circling the
 * trial's wisp target at a distance that swings between the target's min and max hover distances.
 * While no override is set and the target is missing or inactive, Update asks the active trial
 * game for a new target every frame. With neither an override nor a target, the wisp stays where
 * it is.
 */
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// Guide light that hovers beside the item the player should choose (the trial behaviour's wisp target).
    /// </summary>
    public class Wisp : MonoBehaviour
    {
        /// <summary>
        /// Used as the orbit speed in radians per second and, doubled, as the per-frame follow
        /// factor.
        /// </summary>
        private const float Speed = 2f;

        private WispTarget target;
        private bool hasPosOverride;
        private Vector3 posOverride;
        private float hoverAngle;

        /// <summary>
        /// A position to fly to instead of the trial's target.
        /// </summary>
        public Vector3 TargetPosOverride
        {
            set
            {
                posOverride = value;
                // Stays in effect until ResetTarget; while set, Update stops looking for a trial
                // target.
                hasPosOverride = true;
            }
        }

        public void ResetTarget()
        {
            target = null;
            hasPosOverride = false;
        }

        public void TrialStarted()
        {
            ResetTarget();
            UpdateWispTarget();
        }

        public void UpdateWispTarget()
        {
            target = null;
            BaseTrialGame module = GameModule.FindModule<BaseTrialGame>();
            if (module != null && module.trialBehaviour != null && module.activeTrial != null)
            {
                target = module.trialBehaviour.GetWispTarget();
            }
        }

        void Update()
        {
            if (!hasPosOverride && (target == null || !target.gameObject.activeInHierarchy))
            {
                UpdateWispTarget();
            }

            Vector3 goal;
            if (hasPosOverride)
            {
                goal = posOverride;
            }
            else if (target != null)
            {
                hoverAngle += Time.deltaTime * Speed;
                // (sin(2·angle)+1)/2 runs from 0 to 1, so the distance swings between min and max
                // twice per orbit.
                float distance = Mathf.Lerp(target.wispHoverMinDistance, target.wispHoverMaxDistance, (Mathf.Sin(hoverAngle * 2f) + 1f) * 0.5f);
                goal = target.transform.position + target.positionOffset + new Vector3(Mathf.Cos(hoverAngle), Mathf.Sin(hoverAngle), 0f) * distance;
            }
            else
            {
                return;
            }

            // This is exponential smoothing: at 60 fps the factor is 1/60·2·2 ≈ 0.067, so each
            // frame covers that share of the remaining gap.
            transform.position = Vector3.Lerp(transform.position, goal, Mathf.Clamp01(Time.deltaTime * Speed * 2f));
        }
    }
}
