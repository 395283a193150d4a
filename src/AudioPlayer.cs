/*
 * Plays one clip at a time from a configured list on a single AudioSource, with an optional start
 * delay, looping and a per-clip volume. playAudio either switches at once through _onNewClip or
 * starts a fade-out. Update advances that fade each frame and switches to the pending clip when it
 * ends. Update also applies the volume product every frame, so volumeRate and volumeSystemRate
 * take effect on the next frame.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class AudioPlayer : MonoBehaviour {

    [System.Serializable]
    public class AudioData
    {
        public float delayTime;
        public bool loop;
        public AudioClip audioClip;
        public float volume = 1.0f;
    }

    AudioSource m_audioSource;
    public List<AudioData> audioClipList = new List<AudioData>();
    float m_delayTimer;
    float m_volumeRate = 1.0f;
    float m_volumeSystemRate = 1.0f;

    float m_fadeOutTimer;
    float m_fadeOutTime;
    float m_currentMaxVolume;
    float m_volume;
    int m_next = -1;

    public AudioSource audioSource
    {
        get
        {
            return m_audioSource;
        }
    }

    public float volumeRate
    {
        set
        {
            m_volumeRate = value;
        }
    }

    public float volumeSystemRate
    {
        set
        {
            m_volumeSystemRate = value;
        }
    }

    void Awake () {     
        // Reuses an AudioSource already on the object or adds one.
        m_audioSource = GetComponent<AudioSource>();
        if (m_audioSource == null)
        {
            m_audioSource = gameObject.AddComponent<AudioSource>();
        }
        m_audioSource.rolloffMode = AudioRolloffMode.Linear;
    }
	
	// Update is called once per frame
	void Update () {
        // A pending delay starts playback on the frame the timer runs out.
        if (m_delayTimer > 0)
        {
            m_delayTimer -= Time.deltaTime;
            if (m_delayTimer <= 0)
            {
                m_delayTimer = 0;
                m_audioSource.Play();
            }
        }
        _updateFadeOut();
        m_audioSource.volume = m_volume * m_volumeRate * m_volumeSystemRate;
    }

    /// <summary>
    /// 切换音乐
    /// </summary>
    public bool playAudio(int idx, bool cut = false, float fadeOutTime = 0)
    {
        // Only indices that are too large are rejected, returning false.
        if (idx >= audioClipList.Count)
        {
            return false;
        }

        if (m_audioSource.isPlaying)
        {
            // A request for the clip already playing does nothing unless cut is set. With a
            // positive fadeOutTime the switch is deferred, and repeated requests for the same
            // pending index do not restart the fade.
            if (m_audioSource.clip != audioClipList[idx].audioClip || cut) //播放新的音乐
            {
                if (fadeOutTime > 0)
                {
                    if (m_next != idx)
                    {
                        m_fadeOutTimer = m_fadeOutTime = fadeOutTime;
                        m_next = idx;
                    }
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        // Reached when nothing is playing or no fade time was given, so the switch is immediate.
        _onNewClip(idx);
        return true;
    }

    public void stopAudio()
    {
        m_audioSource.Stop();
        m_audioSource.clip = null;
        m_fadeOutTimer = m_fadeOutTime = 0;
        m_delayTimer = 0;
        m_next = -1;
    }

    void _onNewClip(int idx)
    {
        stopAudio();
        m_audioSource.clip = audioClipList[idx].audioClip;
        m_audioSource.loop = audioClipList[idx].loop;
        m_volume = audioClipList[idx].volume;
        m_currentMaxVolume = m_volume;
        if (audioClipList[idx].delayTime > 0)
        {
            m_delayTimer = audioClipList[idx].delayTime;
        }
        else
        {
            m_audioSource.Play();
        }
    }

    void _updateFadeOut()
    {
        if (m_fadeOutTime <= 0)
        {
            return;
        }

        m_fadeOutTimer -= Time.deltaTime;
        // Volume falls linearly from the clip's level to 0: a 2 s fade at volume 0.8 gives
        // 1.5/2*0.8 = 0.6 after 0.5 s.
        m_volume = (m_fadeOutTimer / m_fadeOutTime) * m_currentMaxVolume;
        if (m_fadeOutTimer <= 0)
        {
            // _onNewClip calls stopAudio, which clears the fade state, so this switch happens
            // once.
            _onNewClip(m_next);
        }
    }
}
