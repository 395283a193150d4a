// Stand-in for the Unity engine: AudioClip and AudioSource; nothing is heard, but playing takes the clip's time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public sealed class AudioClip : Object
    {
        [SerializeField] float m_Length = 1f;

        // A blank clip lasts a second.
        public AudioClip() { }

        public float length { get { return m_Length; } }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_audioClip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_Mute;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] AudioRolloffMode m_RolloffMode = AudioRolloffMode.Logarithmic;
        [NonSerialized] bool m_playing;
        [NonSerialized] bool m_paused;
        [NonSerialized] float m_time;
        [NonSerialized] List<float> m_oneShots = new List<float>();

        public AudioClip clip { get { return m_audioClip; } set { m_audioClip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public AudioRolloffMode rolloffMode { get { return m_RolloffMode; } set { m_RolloffMode = value; } }

        public float time
        {
            get { return m_time; }
            set { m_time = value < 0 ? 0 : value; }
        }

        public bool isPlaying { get { return (m_playing && !m_paused) || m_oneShots.Count > 0; } }

        bool canPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        public void Play()
        {
            if (!canPlay() || m_audioClip == null) return;
            m_time = 0f;
            m_playing = true;
            m_paused = false;
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        /// <summary>
        /// volumeScale is ignored here and a one-shot only counts down its clip's length; Unity
        /// plays it at the source volume times volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !canPlay()) return;
            m_oneShots.Add(clip.length);
        }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
            m_time = 0f;
            m_oneShots.Clear();
        }

        public void Pause()
        {
            if (m_playing) m_paused = true;
        }

        public void UnPause()
        {
            m_paused = false;
        }

        void Awake()
        {
            if (m_PlayOnAwake && enabled && m_audioClip != null) Play();
        }

        // The playing clip goes on by the frame's time; one not looping stops at its end.
        void Update()
        {
            // The clip advances by the pitch's size even when pitch is negative, unlike Unity,
            // where a negative pitch plays the clip backward.
            float step = Time.deltaTime * Math.Abs(m_Pitch);
            for (int i = m_oneShots.Count - 1; i >= 0; i--)
                if ((m_oneShots[i] -= step) <= 0) m_oneShots.RemoveAt(i);
            if (!m_playing || m_paused) return;
            if (m_audioClip == null) { Stop(); return; }
            m_time += step;
            float length = m_audioClip.length;
            if (m_time < length) return;
            if (m_Loop && length > 0) m_time %= length;
            else Stop();
        }
    }
}
