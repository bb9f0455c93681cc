/*
 * Map card that temporarily scales one avatar body part by adding a TimedAvatarScaler to the Game
 * object. It can be used only while no TimedAvatarScaler exists in the scene, so the effects never
 * stack.
 */
using QuateVia.avatar;
using QuateVia.sound;
using QuateVia.utils;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    public class AvatarScalerCardBehaviour : BaseMapCardBehaviour
    {
        public AudioClip growSound;
        public AvatarBodyPart targetBodyPart;
        public Vector3 targetScaleMul = new Vector3(2.0f, 2.0f, 2.0f);
        public float durationInMinutes = .5f;
        public float transitionDuration = 1.5f;

        public override bool CanUse()
        {
            var scaler = FindObjectOfType<TimedAvatarScaler>();
            if (scaler != null)
            {
                return false;
            }
            return true;
        }

        public override bool Use()
        {
            bool canUse = CanUse();
            if (canUse)
            {
                var scaler = Game.Instance.gameObject.AddComponent<TimedAvatarScaler>();
                // The default multiplier doubles each axis; a duration of 0.5 minutes is 30
                // seconds, and the transition length is passed on as it stands.
                scaler.StartScaler(targetScaleMul, durationInMinutes, targetBodyPart, transitionDuration);
                // The grow sound plays only when the card was actually used.
                SoundEngine.Instance.Play(growSound);
            }
            return canUse;
        }
    }
}
