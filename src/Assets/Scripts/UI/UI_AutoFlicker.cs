/*
 * Fades the alpha of every Image and Text on this object and its children down and up in a
 * repeating linear ramp. Each ramp lasts changeSpeed seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_AutoFlicker : MonoBehaviour {
    private enum State {
        In,
        Out,
    }

    State m_state = State.Out;
    /// <summary>
    /// The timer starts at 1 and the state at Out, so with changeSpeed 2 the first frame shows
    /// alpha 0.5 and then fades out.
    /// </summary>
    float m_timer = 1f;

    public float changeSpeed = 1f;

    void Update() {
        switch (m_state) {
            case State.In:
                // On the frame a limit is reached, the timer is clamped and the direction flips,
                // and the timer does not move on that frame.
                if(m_timer >= changeSpeed) {
                    m_timer = changeSpeed;
                    m_state = State.Out;
                } else {
                    m_timer += Time.deltaTime;
                }
                break;

            case State.Out:
                if (m_timer <= 0) {
                    m_timer = 0;
                    m_state = State.In;
                } else {
                    m_timer -= Time.deltaTime;
                }
                break;
        }

        _setAlpha(m_timer / changeSpeed);
    }

    void _setAlpha(float a) {
        // Children are looked up on every call, so objects added later also take the current
        // alpha.
        var images = GetComponentsInChildren<Image>();
        foreach (var image in images) {
            var c = image.color;
            c.a = a;
            image.color = c;
        }

        var texts = GetComponentsInChildren<Text>();
        foreach (var text in texts) {
            var c = text.color;
            c.a = a;
            text.color = c;
        }
    }
}
