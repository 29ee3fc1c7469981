// Stand-in for Unity's Animator and ParticleSystem: parameters, state and particles are kept, no clip or emitter runs; not Unity's code.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly int m_ShortNameHash;
        private readonly int m_FullPathHash;
        private readonly float m_Length;
        private readonly float m_NormalizedTime;

        internal AnimatorStateInfo(string stateName, float length, float normalizedTime)
        {
            m_ShortNameHash = Animator.StringToHash(stateName ?? "");
            m_FullPathHash = Animator.StringToHash("Base Layer." + (stateName ?? ""));
            m_Length = length;
            m_NormalizedTime = normalizedTime;
        }

        public float length
        {
            get { return m_Length; }
        }

        /// <summary>Integer part: completed loops; fraction: progress in the current loop.</summary>
        public float normalizedTime
        {
            get { return m_NormalizedTime; }
        }

        /// <summary>True for the state's name, or its path "Base Layer.name".</summary>
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name ?? "");
            return hash == m_ShortNameHash || hash == m_FullPathHash;
        }
    }

    /// <summary>
    /// Keeps parameters by hash (triggers are bools that stay set until ResetTrigger; no controller consumes
    /// them, so GetBool tells whether a trigger was set). There are no clips: the current state is what the
    /// stand-in's own <see cref="SetCurrentState"/> gave (none: length 0, normalizedTime 0); its normalizedTime
    /// then grows with Time.time * speed / length.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_Integers = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private float m_Speed = 1f;
        private string m_StateName = "";
        private float m_StateLength;
        private float m_StateNormalizedTime;
        private float m_StateSetAt;

        /// <summary>CRC-32 of the UTF-8 bytes: the same string always gives the same id.</summary>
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

        public float speed
        {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        public void SetFloat(int id, float value)
        {
            m_Floats[id] = value;
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(StringToHash(name), value);
        }

        public float GetFloat(int id)
        {
            float value;
            return m_Floats.TryGetValue(id, out value) ? value : 0f;
        }

        public float GetFloat(string name)
        {
            return GetFloat(StringToHash(name));
        }

        public void SetBool(int id, bool value)
        {
            m_Bools[id] = value;
        }

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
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
            m_Integers[id] = value;
        }

        public void SetInteger(string name, int value)
        {
            SetInteger(StringToHash(name), value);
        }

        public int GetInteger(int id)
        {
            int value;
            return m_Integers.TryGetValue(id, out value) ? value : 0;
        }

        public int GetInteger(string name)
        {
            return GetInteger(StringToHash(name));
        }

        public void SetTrigger(int id)
        {
            m_Bools[id] = true;
        }

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }

        public void ResetTrigger(int id)
        {
            m_Bools[id] = false;
        }

        public void ResetTrigger(string name)
        {
            ResetTrigger(StringToHash(name));
        }

        /// <summary>The same state for every layer.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float normalizedTime = m_StateNormalizedTime;
            if (m_StateLength > 0f)
            {
                normalizedTime += (Time.time - m_StateSetAt) * m_Speed / m_StateLength;
            }
            return new AnimatorStateInfo(m_StateName, m_StateLength, normalizedTime);
        }

        /// <summary>
        /// Stand-in's own (the host or a test plays the clip's part): the current state is now
        /// <paramref name="stateName"/>, a clip of <paramref name="length"/> seconds at <paramref name="normalizedTime"/>.
        /// </summary>
        public void SetCurrentState(string stateName, float length, float normalizedTime = 0f)
        {
            m_StateName = stateName ?? "";
            m_StateLength = length;
            m_StateNormalizedTime = normalizedTime;
            m_StateSetAt = Time.time;
        }
    }

    /// <summary>Emits nothing: keeps a play flag and the particles that SetParticles gave it.</summary>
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

        /// <summary>Stops emitting; the particles stay until Clear.</summary>
        public void Stop()
        {
            m_IsPlaying = false;
        }

        public void Clear()
        {
            m_Particles.Clear();
        }

        /// <summary>Copies as many particles as fit into <paramref name="particles"/> and returns that number.</summary>
        public int GetParticles(Particle[] particles)
        {
            int count = System.Math.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, count);
            return count;
        }

        /// <summary>The system's particles become the first <paramref name="size"/> of the array (all when negative).</summary>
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
