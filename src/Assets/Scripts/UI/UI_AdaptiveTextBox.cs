/*
 * Rebuilds a vertical stack of Text children from a list of lines, then sets its own height to fit
 * them. The string overload wraps each string in default UITextData and hands off to the
 * UITextData overload. That overload removes the old Text children and creates one Text per entry
 * from a prefab. It stacks the entries downward with margins and spacing, and sets the height to
 * the stacked total or minHeight, whichever is larger. Awake must cache the RectTransform before
 * setWidth or setText is called.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UI_AdaptiveTextBox : MonoBehaviour {
    RectTransform m_rt;

    public int marginSpacing = 10;
    public int textSpacing = 10;

    void Awake() {
        m_rt = GetComponent<RectTransform>();
    }

    public void setWidth(float width) {
        m_rt.sizeDelta = new Vector2(width, m_rt.sizeDelta.y);
    }

    public void setText(List<string> strs, float minHeight = 0) {
        var tds = new List<UITextData>();
        foreach(var s in strs) {
            var td = new UITextData();
            td.text = s;
            tds.Add(td);
        }
        setText(tds, minHeight);
    }

    public void setText(List<UITextData> tds, float minHeight = 0) {
        foreach (var t in GetComponentsInChildren<Text>()) {
            Destroy(t.gameObject);
        }

        // Lines are placed down from half of the height the box had before this call resizes it.
        float maxY = m_rt.sizeDelta.y * 0.5f;
        float preY = 0;

        for (int i = 0; i < tds.Count; i++) {
            var td = tds[i];

            Text text = PrefabFactory.instance.create<Text>(DataPathManager.resPrefabLoadPath + "UI/Text");
            // With anchors stretched across the top edge, a negative width makes each line
            // marginSpacing narrower on both sides.
            text.rectTransform.sizeDelta = new Vector2(-marginSpacing * 2, 0);
            text.rectTransform.anchorMin = new Vector2(0, 1);
            text.rectTransform.anchorMax = new Vector2(1, 1);
            text.rectTransform.pivot = new Vector2(0.5f, 1);
            text.fontSize = td.fontSize;
            text.color = td.color;
            text.text = td.text;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            text.verticalOverflow = VerticalWrapMode.Overflow;

            // Any other alignment value leaves the prefab's own alignment in place.
            switch (td.align) {
                case TextAlignment.Center:
                    text.alignment = TextAnchor.UpperCenter;
                    break;
                case TextAlignment.Left:
                    text.alignment = TextAnchor.UpperLeft;
                    break;
                case TextAlignment.Right:
                    text.alignment = TextAnchor.UpperRight;
                    break;
            }

            text.rectTransform.SetParent(transform, false);

            if (i == 0) {
                preY += marginSpacing;
            } else {
                preY += textSpacing;
            }
            text.rectTransform.localPosition = new Vector3(0, maxY - preY, 0);
            preY += text.preferredHeight;
        }

        // The bottom margin is always added, so an empty list still gives a height of
        // max(marginSpacing, minHeight).
        preY += marginSpacing;
        if (preY > minHeight) {
            m_rt.sizeDelta = new Vector2(m_rt.sizeDelta.x, preY);
        } else {
            m_rt.sizeDelta = new Vector2(m_rt.sizeDelta.x, minHeight);
        }
    }
}
