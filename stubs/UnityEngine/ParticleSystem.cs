// Stand-in for UnityEngine's ParticleSystem: holds its settings and counts emitted particles; nothing is simulated or drawn.
namespace UnityEngine
{
    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
            public Color32 startColor { get; set; }
        }

        bool m_Playing;

        public bool isPlaying => m_Playing;
        public bool loop { get; set; } = true;
        public float duration { get; set; } = 5f;
        public float startDelay { get; set; }
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public float gravityModifier { get; set; }
        public float time { get; set; }

        public void Play() => Play(true);
        public void Play(bool withChildren) => m_Playing = true;
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { m_Playing = false; }
        public void Pause() => m_Playing = false;
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { }
        /// <summary>
        /// IsAlive only reflects whether Play was called more recently than Stop or Pause. Unity's
        /// IsAlive stays true while emitted particles are still living.
        /// </summary>
        public bool IsAlive() => m_Playing;
        /// <summary>
        /// Emit has an empty body, so no particles are created. Unity spawns count particles.
        /// </summary>
        public void Emit(int count) { }
        public void Emit(EmitParams emitParams, int count) { }
    }
}
