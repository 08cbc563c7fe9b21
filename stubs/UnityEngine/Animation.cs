// Stand-in for UnityEngine (Unity engine): Animator and ParticleSystem (inert), AnimationCurve.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;

        /// <summary>
        /// Plays nothing here; Unity's starts the given state.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
        }
    }

    public class ParticleSystem : Component
    {
        private Particle[] particles = Array.Empty<Particle>();

        public struct Particle
        {
            public Color32 startColor { get; set; }
        }

        public struct MainModule
        {
            public int maxParticles { get; set; }
        }

        /// <summary>
        /// Always reports 1000 maximum particles and nothing ever emits, unlike Unity, which reads
        /// the system's settings.
        /// </summary>
        public MainModule main => new MainModule { maxParticles = 1000 };
        public int particleCount => particles.Length;
        public bool isPlaying { get; private set; } = true;

        public int GetParticles(Particle[] buffer)
        {
            int n = Math.Min(buffer.Length, particles.Length);
            Array.Copy(particles, buffer, n);
            return n;
        }

        public void SetParticles(Particle[] buffer, int size) => particles = buffer.Take(size).ToArray();

        public void Stop() => isPlaying = false;
    }

    public struct Keyframe
    {
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }

        public float time { get; set; }
        public float value { get; set; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0)
            {
                return 0;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    Keyframe a = keys[i - 1];
                    Keyframe b = keys[i];
                    // Straight-line blend between neighbouring keys; Unity's curves also use each
                    // key's tangents.
                    return Mathf.Lerp(a.value, b.value, Mathf.InverseLerp(a.time, b.time, time));
                }
            }
            return keys[keys.Length - 1].value;
        }
    }
}
