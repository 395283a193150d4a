/*
 * Fades a startup display in over fadeInOutTime seconds, with the audio volume tied to the same
 * alpha. It then stays visible until close starts a fade-out of equal length, after which it
 * notifies the startup stage and destroys itself.
 */
using UnityEngine;

public class GameStartupShow : MonoBehaviour
{
    private float m_fadeInTimer;
    private float m_fadeOutTimer;
    private float m_alpha;
    private AudioSource m_audio;

    public GameStartupStage startupStage;
    public float fadeInOutTime = 0.5f;

    void Start()
    {
        m_audio = GetComponent<AudioSource>();
        if (m_audio != null)
        {
            m_audio.Play();
        }
        _setAlpha(0.0f);
    }

    void Update()
    {
        // 淡出，结束后通知标题阶段并销毁
        if (m_fadeOutTimer > 0.0f)
        {
            m_fadeOutTimer -= Time.deltaTime;
            // Alpha falls with the remaining time. With a 0.5 s fade, 0.25 s left gives an alpha
            // of 0.5.
            _setAlpha(m_fadeOutTimer / fadeInOutTime);
            if (m_fadeOutTimer <= 0.0f)
            {
                startupStage.onGameShowClosed();
                Destroy(gameObject);
            }
        }
        // 淡入
        else if (m_fadeInTimer < fadeInOutTime)
        {
            m_fadeInTimer += Time.deltaTime;
            _setAlpha(m_fadeInTimer / fadeInOutTime);
        }
    }

    public void close()
    {
        m_fadeOutTimer = fadeInOutTime;
    }

    private void _setAlpha(float alpha)
    {
        m_alpha = Mathf.Clamp01(alpha);
        Func.setAlpha(m_alpha, gameObject);
        if (m_audio != null)
        {
            m_audio.volume = m_alpha;
        }
    }
}
