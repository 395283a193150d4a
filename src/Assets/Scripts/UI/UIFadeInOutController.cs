/*
 * Fades its object in over fadeInTime, holds it, fades it out over fadeOutTime and then destroys
 * it; with autoPlay the hold ends by itself, otherwise a click after stayTime ends it.
 */
using UnityEngine;

public class UIFadeInOutController : MonoBehaviour {
    public enum State {
        FadeIn, 
        Stay,
        FadeOut,
    }

    /// <summary>
    /// Starts as FadeIn, the enum's default, so fading begins on the first Update.
    /// </summary>
    State m_state;
    float m_timer;

    public bool autoPlay = true;

    public float stayTime = 2f;
    public float fadeInTime = 1f;
    public float fadeOutTime = 1f;

    public float clickSpeedUpRate = 4f;

    float m_speed = 1f;

    public State state {
        get {
            return m_state;
        }
    }

    public float timer {
        get {
            return m_timer;
        }
    }

    void Awake() {
    }

    void Update() {
        float t = Time.deltaTime;

        switch (m_state) {
            case State.FadeIn:
                m_timer += t;
                if (m_timer >= fadeInTime) {
                    m_timer = 0f;
                    m_state = State.Stay;
                    Func.setAlpha(1f, gameObject);
                } else {
                    Func.setAlpha(m_timer / fadeInTime, gameObject);
                }
                break;
            case State.Stay:
                if (autoPlay) {
                    // Clicks speed up only the hold: one click at rate 4 makes a 2 s hold pass in
                    // 0.5 s. The check comes before the increment, so the switch happens the frame
                    // after stayTime is reached.
                    t *= m_speed;
                    if (m_timer >= stayTime) {
                        m_timer = 0f;
                        m_state = State.FadeOut;
                    }
                }
                m_timer += t;
                break;
            case State.FadeOut:
                m_timer += t;
                if (m_timer >= fadeOutTime) {
                    m_timer = 0f;
                    Destroy(gameObject);
                } else {
                    Func.setAlpha(1 - m_timer / fadeOutTime, gameObject);
                }
                break;
        }
    }

    public void onClicked() {
        if (autoPlay) {
            m_speed *= clickSpeedUpRate;
        } else {
            // Without autoPlay the timer keeps counting during the hold, and a click before
            // stayTime is ignored.
            if (m_state == State.Stay && m_timer >= stayTime) {
                m_timer = 0f;
                m_state = State.FadeOut;
            }
        }
    }
}
