/*
 * Particle effect that marks an item as correct, wrong or undefined. Emit sends out two particles,
 * one coloured and one smaller and white. They either follow a transform through a FollowTransform
 * component or appear at a fixed point. Emit can also schedule a callback that runs after the
 * particles have faded.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class Highlight : MonoBehaviour
{
    public enum HighlightType
    {
        CORRECT,
        WRONG,
        UNDEFINED
    }

    #region Emit
    private QuateVia.DefaultGameObjectDelegate listener;

    private Color32 GetColor(HighlightType type)
    {
        switch (type)
        {
            case HighlightType.CORRECT:
                return Color.green;
            case HighlightType.WRONG:
                return Color.red;
            default:
                return Color.white;
        }
    }

    public void Emit(Transform followTransform, Vector3 offset, HighlightType type, QuateVia.DefaultGameObjectDelegate listener = null)
    {
        Vector3 position = Vector3.zero;
        // With a FollowTransform component, the emit position stays at zero and the script tracks
        // the target. Without that component, the position is the target's position plus the
        // offset. With no target at all, the offset is used as an absolute position.
        if (followTransform != null)
        {
            var followTransformScript = GetComponent<FollowTransform>();
            if (followTransformScript != null)
            {
                followTransformScript.followTarget = followTransform;
                followTransformScript.offset = offset;
            }
            else
            {
                position = followTransform.position + offset;
            }
        }
        else
        {
            position = offset;
        }

        // The lifetime is read once and used for both particles and for the delay before the
        // callback.
        float lifetime = GetComponent<ParticleSystem>().startLifetime;

        var color32 = GetColor(type);

        var ps = GetComponent<ParticleSystem>();
        var emitPacket = new ParticleSystem.EmitParams
        {
            position = position,
            velocity = Vector3.zero,
            startSize = ps.startSize,
            startLifetime = lifetime,
            startColor = color32
        };
        ps.Emit(emitPacket, 1);

        // The second particle reuses the same packet, but at 40% of the start size and in white.
        emitPacket.startSize = ps.startSize * 0.4f;
        emitPacket.startColor = Color.white;
        ps.Emit(emitPacket, 1);

        // Call the listener if it's not null, and delay it so particles have time to dissapear nicely
        if (listener != null)
        {
            this.listener = listener;
            // The callback fires 0.1 s after the particle lifetime ends, so a 1 s lifetime gives a
            // callback at 1.1 s.
            EventScheduler.Instance.ScheduleEvent(CallListener, lifetime + 0.1f);
        }
    }

    private void CallListener()
    {
        // Only one listener is stored at a time. A second Emit with a listener, made before this
        // one runs, replaces the first listener.
        listener(gameObject);
        listener = null;
    }
    #endregion
}
