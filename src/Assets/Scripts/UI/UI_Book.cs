/*
 * Pages through a list of panels on click: each click fades the current page out while the next
 * one slides sideways, and once the last page has faded onEndedEvent fires. m_inTimer and
 * m_outTimer count down the slide and the fade, and Update drives both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_Book : MonoBehaviour {
    public delegate void onEnded();
    public delegate void onTurnPage(int idx);

    public float turnPageTime = 1f;
    public float pageFadeOutTime = 0.5f;
    public float fadeOutDelayTime = 0.5f;

    public float turnDist = 30f;

    public bool pageLock = false;

    public List<RectTransform> pageList = new List<RectTransform>();

    public event onEnded onEndedEvent;
    public event onTurnPage onTurnPageEvent;

    int m_currentIdx = 0;

    float m_inTimer;
    float m_outTimer;

    RectTransform m_inPage;
    RectTransform m_outPage;

    Vector3 m_inPagePos;

    void Awake() {
        m_currentIdx = 0;

        foreach (var tr in pageList) {
            // Every page shares one handler, so any click advances from m_currentIdx whichever
            // page was hit.
            EventTriggerListener.Get(tr.gameObject).onClick += _onPageClicked;
        }
    }

    void Update() {
        float t = Time.deltaTime;
        if (m_inTimer > 0) {
            m_inTimer -= t;
            if (m_inTimer <= 0) {
                m_inTimer = 0;
                m_inPage.localPosition = m_inPagePos;
                m_inPage = null;
            } else {
                // While the remaining slide time is at least fadeOutDelayTime the fade timer is
                // held full; with turnPageTime 1 and delay 0.5 the old page starts fading after
                // 0.5 s.
                if (m_inTimer >= fadeOutDelayTime) {
                    m_outTimer = pageFadeOutTime;
                }
                // The page is offset right by turnDist scaled by the curve helpers, mirrored
                // around the midpoint, and snapped back to m_inPagePos when the timer ends.
                float halfTime = turnPageTime * 0.5f;
                if (m_inTimer < halfTime) {                  
                    m_inPage.localPosition = Func.curve_slowFast(m_inTimer / halfTime) * turnDist * Vector3.right + m_inPagePos;
                } else {
                    m_inPage.localPosition = Func.curve_fastSlow((m_inTimer - halfTime) / halfTime) * turnDist * Vector3.left + m_inPagePos + turnDist * Vector3.right;
                }
            }
        }

        if (m_outTimer > 0) {
            m_outTimer -= t;
            if (m_outTimer <= 0) {
                m_outTimer = 0;
                Func.setAlpha(0, m_outPage.gameObject);
                m_outPage.gameObject.SetActive(false);
                m_outPage = null;
                if(m_currentIdx >= pageList.Count) {
                    _onEnd();
                    return;
                }
            } else {
                Func.setAlpha(m_outTimer / pageFadeOutTime, m_outPage.gameObject);
            }
        } else if(m_outPage != null && m_inTimer == 0) {
            Func.setAlpha(0, m_outPage.gameObject);
            m_outPage.gameObject.SetActive(false);
            m_outPage = null;
            if (m_currentIdx >= pageList.Count) {
                _onEnd();
                return;
            }
        }
    }

    void _onEnd() {        
        if(onEndedEvent != null) {
            onEndedEvent();
        }
    }

	void _onPageClicked() {
		if (pageLock || m_currentIdx >= pageList.Count) {
            return;
        }

        // Clicks are ignored while more than 0.05 s of slide remains, so quick taps cannot skip
        // pages; a page still fading from an earlier click is hidden at once.
        if (turnPageTime > 0.1f) {
            if (m_inTimer > 0.05f) {
                return;
            }
        }

        if (onTurnPageEvent != null) {
            onTurnPageEvent(m_currentIdx);
        }

        if (m_outPage != null) {
            Func.setAlpha(0, m_outPage.gameObject);
            m_outPage.gameObject.SetActive(false);
        }
        m_outPage = pageList[m_currentIdx];
        ++m_currentIdx;

        // The last page has nothing to slide in, only the fade, after which Update finds the index
        // past the end and ends the book.
        if (m_currentIdx >= pageList.Count) {
            m_outTimer = pageFadeOutTime;
            m_inTimer = 0;
            m_inPage = null;
        } else {
            m_inTimer = turnPageTime;
            m_inPage = pageList[m_currentIdx];
            m_inPagePos = m_inPage.transform.localPosition;

            if (fadeOutDelayTime == 0 || fadeOutDelayTime > turnPageTime) {
                m_outTimer = pageFadeOutTime;
            }
        }
    }
}
