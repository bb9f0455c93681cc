/*
 * Plays particle bursts for the score bar: a WRONG type emits 30 wrong particles, and any other
 * type emits one highlight particle and 30 correct-burst particles.
 */
using UnityEngine;
using QuateVia.adaptation;

/**
 * This class is used by the burst score bar
 **/
public class ScoreBarParticleBurst : MonoBehaviour {
    public ParticleSystem correctBurstParticles;
    public ParticleSystem correctHighlightParticles;
    public ParticleSystem wrongBurstParticles;
    internal void Burst(Highlight.HighlightType type)
    {
        if(type == Highlight.HighlightType.WRONG)
        {
            wrongBurstParticles.Emit(30);
        } else
        {
            correctHighlightParticles.Emit(1);
            correctBurstParticles.Emit(30);
        }
    }
}
