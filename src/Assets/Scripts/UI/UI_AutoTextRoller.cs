/*
 * Shows pushed strings as labels cloned from uiTextObj. Each label rises at speed units per second
 * and is destroyed after time seconds. A push that comes while the merge window from the last new
 * label is open is appended to the newest label instead. Only creating a label reopens that
 * window, and clear destroys every label and closes the window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_AutoTextRoller : MonoBehaviour {
    public class TextData {
        public GameObject go;
        public Text text;
        public float timer;
    }

    public GameObject uiTextObj;
    List<TextData> m_textDataList = new List<TextData>();

    public float time = 1f;
    public float speed = 50f;

    public float mergeTime = 0.2f;
    float m_mergeTimer = 0f;

    void Start () {
		
	}

    void Update() {
        float t = Time.deltaTime;
        // The loop runs backwards so that removing an expired entry does not skip the next one.
        for (int i = m_textDataList.Count - 1; i >= 0; --i) {
            var tData = m_textDataList[i];
            tData.timer -= t;
            if (tData.timer <= 0) {
                Destroy(tData.go);
                m_textDataList.Remove(tData);
            } else {
                var pos = tData.go.transform.localPosition;
                pos.y += speed * t;
                tData.go.transform.localPosition = pos;
            }
        }

        // The merge window counts down and is clamped at zero, which lets push create a new label
        // again.
        if (m_mergeTimer > 0) {
            m_mergeTimer -= t;
            if (m_mergeTimer < 0) {
                m_mergeTimer = 0;
            }
        }
    }

    public void push(string text) {
        if (m_mergeTimer <= 0) {
            _createNew(text);
        } else {
            // If every label has already expired while the window is still open, a new label is
            // created.
            if (m_textDataList.Count > 0) {
                var tData = m_textDataList[m_textDataList.Count - 1];
                // With mergeTime 0.2, pushing "A" and then "B" 0.1 seconds later gives one label
                // "A   B". A push about 0.25 seconds after "A" starts a new label, because
                // appending does not extend the window.
                tData.text.text += "   " + text;
            } else {
                _createNew(text);
            }
        }
    }

    public void clear() {
        m_mergeTimer = 0;
        for (int i = m_textDataList.Count - 1; i >= 0; --i) {
            var tData = m_textDataList[i];
            Destroy(tData.go);
        }
        m_textDataList.Clear();
    }

    void _createNew(string text) {
        var tData = new TextData();
        tData.go = Instantiate(uiTextObj);
        // The Text is searched among the clone's children, so it may sit below the cloned root.
        tData.text = tData.go.GetComponentInChildren<Text>();
        tData.go.transform.SetParent(transform, false);
        tData.text.text = text;
        tData.timer = time;

        m_mergeTimer = mergeTime;

        m_textDataList.Add(tData);
    }
}
