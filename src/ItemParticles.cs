/*
 * Emits a burst of particles for an item, using the particle system's own start settings. With a
 * radius, the particles are placed evenly around a circle centred on the given point. Without a
 * radius, the object moves to the point and emits a plain burst there.
 */
using UnityEngine;

public class ItemParticles : MonoBehaviour
{
    private ParticleSystem _particleSystem;
    public int particles = 30;

    private ParticleSystem ItemParticleSystem
    {
        get
        {
            if (_particleSystem == null)
            {
                _particleSystem = GetComponent<ParticleSystem>();
            }
            return _particleSystem;
        }
    }

    public void EmitParticles(Vector3 point, float r = 0)
    {
        if (r > 0f)
        {
            // Emit the particles evenly around a circle, moving along its tangent
            float speedFactor = ItemParticleSystem.startSpeed / r;
            // The particles are spaced 2π / particles apart. With the default of 30, that is 12
            // degrees, and angle 0 gives the offset (0, r).
            float angleStep = Mathf.PI * 2f / particles;
            float size = ItemParticleSystem.startSize;
            float lifetime = ItemParticleSystem.startLifetime;
            Color32 color = ItemParticleSystem.startColor;

            for (int i = 0; i < particles; i++)
            {
                float angle = i * angleStep;
                float cos = Mathf.Cos(angle);
                float sin = Mathf.Sin(angle);
                var offset = new Vector3(-r * sin, r * cos, 0f);
                // Each velocity points along its particle's offset from the centre and has a
                // length equal to startSpeed, because the offset's length r cancels the 1/r in
                // speedFactor.
                var velocity = offset * speedFactor;

                var emitParams = new ParticleSystem.EmitParams
                {
                    position = point + offset,
                    velocity = velocity,
                    startSize = size,
                    startLifetime = lifetime,
                    startColor = color
                };
                ItemParticleSystem.Emit(emitParams, 1);
            }
        }
        else
        {
            // Without a radius, the point is treated as this object's local position.
            transform.localPosition = point;
            ItemParticleSystem.Emit(particles);
        }
    }
}
