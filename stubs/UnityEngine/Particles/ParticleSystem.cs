// Stand-in for the engine's ParticleSystem with its modules, MinMaxCurve, MinMaxGradient and Burst: keeps its settings and whether it was played, paused or stopped; emits and simulates nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    /// <summary>
    /// Has no fields here, so a received event tells nothing; Unity's event carries the
    /// intersection point, normal, velocity and the component hit.
    /// </summary>
    public struct ParticleCollisionEvent { }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            ParticleSystemCurveMode m_Mode;
            float m_ConstantMin, m_ConstantMax;

            public MinMaxCurve(float constant) { m_Mode = ParticleSystemCurveMode.Constant; m_ConstantMin = 0f; m_ConstantMax = constant; }

            public ParticleSystemCurveMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float constantMin { get { return m_ConstantMin; } set { m_ConstantMin = value; } }
            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            ParticleSystemGradientMode m_Mode;
            Color m_ColorMin, m_ColorMax;

            public MinMaxGradient(Color color) { m_Mode = ParticleSystemGradientMode.Color; m_ColorMin = default(Color); m_ColorMax = color; }

            public ParticleSystemGradientMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public Color color { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public Color colorMin { get { return m_ColorMin; } set { m_ColorMin = value; } }
            public Color colorMax { get { return m_ColorMax; } set { m_ColorMax = value; } }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct Burst
        {
            float m_Time;
            short m_Count;

            public Burst(float time, short count) { m_Time = time; m_Count = count; }
        }

        // The modules are handles: what is set through a copy is set on the system.
        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve startLifetime { get { return m_System.m_StartLifetime; } set { m_System.m_StartLifetime = value; } }
            public MinMaxCurve startSpeed { get { return m_System.m_StartSpeed; } set { m_System.m_StartSpeed = value; } }
            public MinMaxCurve startSize { get { return m_System.m_StartSize; } set { m_System.m_StartSize = value; } }
            public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }

            // For a constant size this is the size itself.
            public float startSizeMultiplier { get { return m_System.m_StartSize.constant; } set { m_System.m_StartSize.constant = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve rateOverTime { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value; } }
            public MinMaxCurve rate { get { return rateOverTime; } set { rateOverTime = value; } }
            public MinMaxCurve rateOverDistance { get { return m_System.m_RateOverDistance; } set { m_System.m_RateOverDistance = value; } }
            public void SetBursts(Burst[] bursts) { m_System.m_Bursts = bursts != null ? (Burst[])bursts.Clone() : new Burst[0]; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_System;
            internal ShapeModule(ParticleSystem system) { m_System = system; }

            public float radius { get { return m_System.m_ShapeRadius; } set { m_System.m_ShapeRadius = value; } }
            public float angle { get { return m_System.m_ShapeAngle; } set { m_System.m_ShapeAngle = value; } }
            public float length { get { return m_System.m_ShapeLength; } set { m_System.m_ShapeLength = value; } }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem m_System;
            internal SizeOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve size { get { return m_System.m_SizeOverLifetime; } set { m_System.m_SizeOverLifetime = value; } }
        }

        MinMaxCurve m_StartLifetime = 5f;
        MinMaxCurve m_StartSpeed = 5f;
        MinMaxCurve m_StartSize = 1f;
        MinMaxGradient m_StartColor = Color.white;
        int m_MaxParticles = 1000;
        bool m_EmissionEnabled = true;
        MinMaxCurve m_RateOverTime = 10f;
        MinMaxCurve m_RateOverDistance = 0f;
        Burst[] m_Bursts = new Burst[0];
        float m_ShapeRadius = 1f;
        float m_ShapeAngle = 25f;
        float m_ShapeLength = 5f;
        MinMaxCurve m_SizeOverLifetime = 1f;
        bool m_Playing;
        int m_ParticleCount;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(this); } }

        // The older direct settings, the same values as the main module's.
        public float startSize { get { return m_StartSize.constant; } set { m_StartSize = value; } }
        public float startLifetime { get { return m_StartLifetime.constant; } set { m_StartLifetime = value; } }
        public Color startColor { get { return m_StartColor.color; } set { m_StartColor = value; } }
        public int maxParticles { get { return m_MaxParticles; } set { m_MaxParticles = value; } }
        public bool enableEmission { get { return m_EmissionEnabled; } set { m_EmissionEnabled = value; } }

        /// <summary>
        /// Starts false and changes only through Play, Pause, Stop and Simulate; unlike Unity, a
        /// system is never started on awake and never stops by itself when its duration runs out.
        /// </summary>
        public bool isPlaying { get { return m_Playing; } }
        /// <summary>
        /// Changes only through Emit, Clear, a clearing Stop and a restarting Simulate; Play emits
        /// nothing, whereas Unity's count rises as the system emits and falls as particles die.
        /// </summary>
        public int particleCount { get { return m_ParticleCount; } }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren) return new[] { this };
            return gameObject.GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play(bool withChildren = true) { foreach (var s in Systems(withChildren)) s.m_Playing = true; }
        public void Pause(bool withChildren = true) { foreach (var s in Systems(withChildren)) s.m_Playing = false; }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var s in Systems(withChildren))
            {
                s.m_Playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) s.m_ParticleCount = 0;
            }
        }

        public void Clear(bool withChildren = true) { foreach (var s in Systems(withChildren)) s.m_ParticleCount = 0; }

        // Emitted particles stay (nothing ages them), up to the system's maximum.
        public void Emit(int count) { m_ParticleCount = Mathf.Clamp(m_ParticleCount + count, 0, m_MaxParticles); }

        // Simulating leaves the systems paused, as in the engine; a restart clears them first.
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            // The time t is ignored. Unity advances the systems by t seconds and emits along the
            // way, but here the count is only zeroed on restart and is otherwise left as it was.
            foreach (var s in Systems(withChildren))
            {
                if (restart) s.m_ParticleCount = 0;
                s.m_Playing = false;
            }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        float m_LengthScale = 2f;
        float m_VelocityScale;
        Mesh m_Mesh;

        public float lengthScale { get { return m_LengthScale; } set { m_LengthScale = value; } }
        public float velocityScale { get { return m_VelocityScale; } set { m_VelocityScale = value; } }
        public Mesh mesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }
}
