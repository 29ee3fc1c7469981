// Stand-in for Unity's audio types (AudioClip, AudioSource): playback state and time only, no sound is made; not Unity's code.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine
{
    // A placeholder clip: a name and a length in seconds (settable so asset bundles can give it).
    public class AudioClip : Object
    {
        [SerializeField] private float m_Length;

        [JsonProperty("length")]
        public float length
        {
            get { return m_Length; }
            set { m_Length = value; }
        }
    }

    // Plays nothing but keeps what a source does: isPlaying turns true on Play and time advances by Time.deltaTime
    // each frame (times the pitch); at the clip's end it wraps when loop is set, else playback stops and time returns
    // to 0. It is a MonoBehaviour in the stand-in so the loop's Update reaches it (so, like Unity's audio, an inactive
    // or disabled source does not advance).
    public class AudioSource : MonoBehaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private bool m_Loop;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private float m_SpatialBlend;
        private float m_Time;
        private bool m_IsPlaying;

        // Stand-in's own record: every clip given to PlayOneShot, in order.
        public List<AudioClip> PlayedOneShots { get; } = new List<AudioClip>();

        // Assigning a different clip stops playback and rewinds.
        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (!ReferenceEquals(m_Clip, value))
                {
                    m_IsPlaying = false;
                    m_Time = 0f;
                }
                m_Clip = value;
            }
        }

        public float time
        {
            get { return m_Time; }
            set { m_Time = Mathf.Max(0f, value); }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public float spatialBlend
        {
            get { return m_SpatialBlend; }
            set { m_SpatialBlend = Mathf.Clamp(value, 0f, 1f); }
        }

        public bool isPlaying
        {
            get { return m_IsPlaying; }
        }

        // Plays the clip from the start; without a clip nothing plays.
        public void Play()
        {
            if (m_Clip == null)
            {
                return;
            }
            m_Time = 0f;
            m_IsPlaying = true;
        }

        public void Stop()
        {
            m_IsPlaying = false;
            m_Time = 0f;
        }

        // Fire and forget: recorded in PlayedOneShots; the source's own clip and state stay.
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null)
            {
                PlayedOneShots.Add(clip);
            }
        }

        private void Update()
        {
            if (!m_IsPlaying)
            {
                return;
            }
            if (m_Clip == null)
            {
                Stop();
                return;
            }
            m_Time += Time.deltaTime * Mathf.Abs(m_Pitch);
            float length = m_Clip.length;
            if (m_Time < length)
            {
                return;
            }
            if (m_Loop)
            {
                m_Time = length > 0f ? m_Time % length : 0f;
            }
            else
            {
                Stop();
            }
        }
    }
}
