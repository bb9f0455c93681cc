/*
 * Each frame this offsets the eye sprite from its start position. Normally it points at a target
 * object, or at GInput.mousePosition when there is none. During a Spin window it circles around
 * the start point instead. The offset length never exceeds eyeTravelDistance times the sprite's
 * scaled width.
 */
using UnityEngine;

namespace QuateVia.ingame.laddergame
{
    public class GhostEyes : MonoBehaviour
    {
        public float eyeTravelDistance = 0.1f;

        /// <summary>
        /// Captured in Start. All offsets are measured from this point.
        /// </summary>
        Vector3 initPos;
        GameObject target;

        /// <summary>
        /// Starts at -1 so Time.time is already past it and the eyes begin in looking mode.
        /// </summary>
        float spinningEndTime = -1;
        float spinningSpeed;

        Sprite sprite;

        void Start()
        {
            initPos = transform.localPosition;
            sprite = GetComponent<SpriteRenderer>().sprite;
        }

        public void StareAt(GameObject obj)
        {
            target = obj;
        }

        public void Spin(float duration)
        {
            // Two full turns over the duration. For example, 1.5 s gives 480 degrees per second.
            spinningSpeed = 360f * 2 / duration;
            spinningEndTime = Time.time + duration;
        }

        void Update()
        {
            var size = sprite.bounds.size;
            size.x *= transform.localScale.x;
            size.y *= transform.localScale.y;
            size.z *= transform.localScale.z;

            // For example, a scaled width of 0.5 and the default 0.1 give an offset of up to 0.05.
            float maxExt = size.x * eyeTravelDistance;
            float curTime = Time.time;

            if (curTime > spinningEndTime)
            {
                // World-space size of the main camera's view.
                Vector3 eyeMax = Camera.main.ViewportToWorldPoint(new Vector3(1, 1, 0)) - Camera.main.ViewportToWorldPoint(new Vector3(0, 0, 0));

                Vector3 focusWPos;

                if (target != null)
                {
					focusWPos = target.transform.position;
                }
                else
                {
                    focusWPos = new Vector3(GInput.mousePosition.x, GInput.mousePosition.y, 0);
                    focusWPos = Camera.main.ScreenToWorldPoint(focusWPos);
                }

                Vector3 lookDir = focusWPos - transform.position;
                // The direction is scaled by half the view width and then clamped to length 1.
                // Distant targets therefore push the eyes to the full maxExt.
                lookDir *= eyeMax.x * 0.5f;
				lookDir.z = 0;
                lookDir=Vector3.ClampMagnitude(lookDir, 1);

                transform.localPosition = initPos + lookDir * maxExt;

            }
            else
            {

                // detach eys, spinning around
                var speed = Time.deltaTime * spinningSpeed;
                var curDir = transform.localPosition - initPos;
                // A centered eye starts from up, so normalizing never gets a zero vector.
                if (curDir.sqrMagnitude < Mathf.Epsilon) curDir = Vector3.up;
                curDir.z = 0;
                // Rotates the current direction by this frame's angle about z. The eye stays at
                // radius maxExt.
                curDir = Quaternion.AngleAxis(speed, Vector3.forward) * curDir.normalized;
                transform.localPosition = initPos + curDir.normalized * maxExt;

            }
        }
    }



}
