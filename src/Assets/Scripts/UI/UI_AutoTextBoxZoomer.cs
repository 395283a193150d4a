/*
 * Resizes the parent RectTransform to fit this object's Text, once in Awake and again on every
 * OnGUI call. In vertical mode the height grows by intervalHeight for each line step above
 * minHCount, starting from the parent's starting height. Otherwise the width becomes the preferred
 * text width plus intervalWidth.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_AutoTextBoxZoomer : MonoBehaviour {
    public bool vertical;
    public float intervalWidth;
    public float intervalHeight;

    public int minHCount;

    int m_lastHCount;
    Text m_uiText;
    RectTransform m_parentRt;
    RectTransform m_rt;
    float m_defaultParentH;

	void Awake () {
        m_uiText = GetComponent<Text>();
        m_parentRt = transform.parent == null ? null : transform.parent.GetComponent<RectTransform>();
        m_rt = GetComponent<RectTransform>();

        m_lastHCount = minHCount;
        // The parent height at Awake is the fixed baseline for all later vertical growth.
        m_defaultParentH = m_parentRt.sizeDelta.y;

        OnGUI();
    }

    void OnGUI() {
        var size = m_parentRt.sizeDelta;
        if (vertical) {
            // With preferredHeight 95 and intervalHeight 30, hCount is 3, and with minHCount 2 the
            // height becomes the baseline plus 30.
            int hCount = (int)(m_uiText.preferredHeight / intervalHeight);
            // The height is only recomputed when the count changes. Since the last count starts at
            // minHCount, a first count equal to it leaves the size as it is.
            if (m_lastHCount != hCount) {
                m_lastHCount = hCount;
                if (hCount < minHCount) {
                    m_lastHCount = minHCount;
                    size.y = m_defaultParentH;
                } else {
                    size.y = m_defaultParentH + (hCount - minHCount) * intervalHeight;
                }
            }
        } else {
            size.x = m_uiText.preferredWidth + intervalWidth;
        }

        m_parentRt.sizeDelta = size;
    }
}
