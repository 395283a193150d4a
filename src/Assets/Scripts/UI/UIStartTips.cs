/*
 * Once the UIFadeInOutController on the same object is in its Stay state and its timer has reached
 * stayTime, the continue text is switched on.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStartTips : MonoBehaviour {
    UIFadeInOutController m_fadeInOut;

    public Text m_continueText;

    void Start() {
        m_fadeInOut = GetComponent<UIFadeInOutController>();
    }

    void Update() {
        // The check on the text's active state comes first, so the fade state is no longer
        // examined once the text is showing.
        if (m_continueText.isActiveAndEnabled == false) {
            if(m_fadeInOut.state == UIFadeInOutController.State.Stay) {
                if (m_fadeInOut.timer >= m_fadeInOut.stayTime) {
                    m_continueText.gameObject.SetActive(true);
                }
            }
        }
    }
}
