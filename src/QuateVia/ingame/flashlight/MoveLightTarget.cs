/*
 * Moves this object at constant velocity from start to end over moveTime seconds each time the
 * component is enabled, then disables itself and invokes finishedListener.
 */
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.ingame.flashlight
{
    public class MoveLightTarget : MonoBehaviour
    {
        public Vector3 start;
        public Vector3 end;

        public float moveTime = 3;
        private Vector3 velocity;
        private float remainingTime;

        public UnityEvent finishedListener = new UnityEvent();

        void OnEnable()
        {
            // start, end and moveTime are read only here, so they must be set before the component
            // is enabled.
            this.transform.position = start;
            velocity = (end - start) / moveTime;
            remainingTime = moveTime;
        }

        void LateUpdate()
        {
            this.transform.position += velocity * Time.deltaTime;
            remainingTime -= Time.deltaTime;
            // There is no clamp, so the final frame can carry the object up to one frame's
            // movement past end.
            if (remainingTime <= 0)
            {
                this.enabled = false;
                finishedListener.Invoke();
            }
        }
    }
}
