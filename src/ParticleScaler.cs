/*
 * Keeps child particle systems in step with this object's world X scale. Awake collects them and
 * applies the first scale. Each frame, lossyScale.x is compared with the last applied value, and
 * start size, start speed and gravity of every system are multiplied by the ratio. Changes of 0.01
 * or less are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

/**
 * Scales particles accordingly to the parent GameObject Transform
 * */
public class ParticleScaler : MonoBehaviour
{
    Transform _transform;
    /// <summary>
    /// Starts at 1, so the first update treats the particle values as set for scale 1.
    /// </summary>
    float prevXScale = 1f;

    List<ParticleSystem> particleSystems = new List<ParticleSystem>();

    void Awake()
    {
        _transform = GetComponent<Transform>();

        GetComponentsInChildren<ParticleSystem>(particleSystems);

        UpdateScale();
    }

    /// <summary>
    /// Both overloads multiply values in place, so each call scales what the system holds now.
    /// </summary>
    public static void SetParticleSystemScale(float scale, params ParticleSystem[] particleSystems)
    {
        for (int i = 0; i < particleSystems.Length; ++i)
        {
            ParticleSystem system = particleSystems[i];
            system.startSize *= scale;
            system.startSpeed *= scale;
            system.gravityModifier *= scale;
        }
    }

    public static void SetParticleSystemScale(float scale, List<ParticleSystem> particleSystems)
    {
        for (int i = 0; i < particleSystems.Count; ++i)
        {
            ParticleSystem system = particleSystems[i];
            system.startSize *= scale;
            system.startSpeed *= scale;
            system.gravityModifier *= scale;
        }
    }

    void Update()
    {
        UpdateScale();
    }

    void UpdateScale()
    {
        float currentScale = _transform.lossyScale.x;
        if (Mathf.Abs(currentScale - prevXScale) > 0.01f)
        {
            // A ratio is used because the values are multiplied in place: going from scale 2 to 3
            // multiplies by 1.5.
            float scaleChange = currentScale / prevXScale;
            prevXScale = currentScale;

            SetParticleSystemScale(scaleChange, particleSystems);
        }

    }
}
