// Stand-in for the Unity engine: the legacy Animation component; its states keep time, nothing is animated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        [SerializeField] float m_Length = 1f;

        // A blank clip lasts a second.
        public AnimationClip() { }

        public float length { get { return m_Length; } }
    }

    public sealed class AnimationState
    {
        internal bool m_playing;

        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
            speed = 1f;
        }

        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public float speed { get; set; }
        public float time { get; set; }
        public float length { get { return clip == null ? 0f : clip.length; } }
        public bool enabled { get { return m_playing; } set { m_playing = value; } }
    }

    public sealed class Animation : Behaviour
    {
        [SerializeField] AnimationClip m_Animation;
        [SerializeField] AnimationClip[] m_Animations = new AnimationClip[0];
        [SerializeField] bool m_PlayAutomatically = true;
        [NonSerialized] List<AnimationState> m_states;

        public AnimationClip clip { get { return m_Animation; } set { m_Animation = value; } }
        public bool playAutomatically { get { return m_PlayAutomatically; } set { m_PlayAutomatically = value; } }

        // A state for the default clip and for each listed clip, by the clip's name.
        List<AnimationState> states
        {
            get
            {
                if (m_states == null)
                {
                    m_states = new List<AnimationState>();
                    foreach (AnimationClip c in new[] { m_Animation }.Concat(m_Animations))
                        if (c != null && this[c.name] == null) m_states.Add(new AnimationState(c, c.name));
                }
                return m_states;
            }
        }

        public AnimationState this[string name]
        {
            get { return states.FirstOrDefault(s => s.name == name); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState old = this[newName];
            if (old != null) states.Remove(old);
            states.Add(new AnimationState(clip, newName));
        }

        public bool isPlaying { get { return states.Any(s => s.m_playing); } }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.m_playing;
        }

        public bool Play()
        {
            return m_Animation != null && Play(m_Animation.name);
        }

        // Plays the named state from its start and stops the others, as Unity's default play mode does.
        public bool Play(string animation)
        {
            AnimationState s = this[animation];
            if (s == null || !isActiveAndEnabled) return false;
            foreach (AnimationState o in states) o.m_playing = false;
            s.time = 0f;
            s.m_playing = true;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in states) { s.m_playing = false; s.time = 0f; }
        }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s != null) { s.m_playing = false; s.time = 0f; }
        }

        void Awake()
        {
            if (m_PlayAutomatically) Play();
        }

        // A state plays once: it stops when its time passes its length.
        void Update()
        {
            // Every state stops at its end here; Unity's Animation also has wrap modes such as
            // Loop and PingPong that keep a state running, which this stub lacks.
            foreach (AnimationState s in states)
            {
                if (!s.m_playing) continue;
                s.time += Time.deltaTime * s.speed;
                if (s.time >= s.length || s.time < 0f) { s.m_playing = false; s.time = 0f; }
            }
        }
    }
}
