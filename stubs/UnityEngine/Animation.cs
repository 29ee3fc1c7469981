// Stand-in for Unity's Animator and ParticleSystem: bool parameters and particles are kept, no clip or emitter runs; not Unity's code.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    // No clip runs, so the current state is always empty.
    public struct AnimatorStateInfo
    {
        public float length => 0f;
        public float normalizedTime => 0f;
    }

    // Keeps bool parameters by hash (triggers are bools that stay set: no controller consumes them, so GetBool tells
    // whether a trigger was set). Nothing reads float or int parameters, so they are not kept.
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();

        // CRC-32 of the UTF-8 bytes: the same string always gives the same id.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int i = 0; i < 8; ++i)
                {
                    crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return unchecked((int)~crc);
        }

        public void SetFloat(int id, float value)
        {
        }

        public void SetBool(int id, bool value)
        {
            m_Bools[id] = value;
        }

        public bool GetBool(int id)
        {
            bool value;
            return m_Bools.TryGetValue(id, out value) && value;
        }

        public bool GetBool(string name)
        {
            return GetBool(StringToHash(name));
        }

        public void SetInteger(int id, int value)
        {
        }

        public void SetInteger(string name, int value)
        {
        }

        public void SetTrigger(int id)
        {
            m_Bools[id] = true;
        }

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return default(AnimatorStateInfo);
        }
    }

    // Emits nothing: keeps a play flag and the particles that SetParticles gave it.
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            private Vector3 m_Position;
            private float m_RemainingLifetime;

            public Vector3 position
            {
                get { return m_Position; }
                set { m_Position = value; }
            }

            public float remainingLifetime
            {
                get { return m_RemainingLifetime; }
                set { m_RemainingLifetime = value; }
            }
        }

        private readonly List<Particle> m_Particles = new List<Particle>();
        private bool m_IsPlaying;

        public bool isPlaying
        {
            get { return m_IsPlaying; }
        }

        public void Play()
        {
            m_IsPlaying = true;
        }

        // Stops emitting; the particles stay until Clear.
        public void Stop()
        {
            m_IsPlaying = false;
        }

        public void Clear()
        {
            m_Particles.Clear();
        }

        // Copies as many particles as fit into the array and returns that number.
        public int GetParticles(Particle[] particles)
        {
            int count = System.Math.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, count);
            return count;
        }

        // The system's particles become the array's first 'size' ones (all when size is negative).
        public void SetParticles(Particle[] particles, int size = -1)
        {
            int count = size < 0 ? particles.Length : System.Math.Min(size, particles.Length);
            m_Particles.Clear();
            for (int i = 0; i < count; ++i)
            {
                m_Particles.Add(particles[i]);
            }
        }
    }
}
