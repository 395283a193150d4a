/*
 * Turns the first touch into press, drag, release and double-tap input, sending each either to the
 * Part that was pressed or to callbacks registered for the whole screen. update runs a small state
 * machine: on a new press it checks for a double tap, then _isPartTouched picks the target by
 * screenTouchMode; later frames send drag or release to that same target until the finger lifts.
 * Nothing is detected while a GameSceneMaker component sits on the same object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TouchEventManager : MonoBehaviour {
    /// <summary>
    /// FirstPriority always gives presses to the screen callbacks, LastPriority always raycasts for
    /// parts, and LeftCtrl_TwoFingers gives them to the screen while left Ctrl is held and raycasts
    /// otherwise.
    /// </summary>
    public enum ScreenTouchMode {
        FirstPriority, // 先点击的优先级
        LastPriority, // 后点击的优先级
        LeftCtrl_TwoFingers, // 按下左ctrl键或者双指触碰优先
    }

    bool m_isMouseDown = false;
    Part m_currentPart = null;
    /// <summary>
    /// Holds the realtimeSinceStartup time of the last single press; 0 means no press is waiting to
    /// be paired into a double tap.
    /// </summary>
    float m_lastTouchTime = 0f;

    public ScreenTouchMode screenTouchMode = ScreenTouchMode.LeftCtrl_TwoFingers;
    public float doubleTouchTime = 0.25f;

    public delegate void onScreenTouchDownDelegate(Vector3 touchPos);
    public delegate void onScreenTouchUpDelegate(Vector3 touchPos);
    public delegate void onScreenTouchDragDelegate(Vector3 touchPos);
    public delegate void onScreenDoubleTouchedDelegate(Vector3 touchPos);

    private event onScreenTouchDownDelegate _onScreenTouchDownEvent;
    private event onScreenTouchUpDelegate _onScreenTouchUpEvent;
    private event onScreenTouchDragDelegate _onScreenTouchDragEvent;
    private event onScreenDoubleTouchedDelegate _onScreenDoubleTouchedEvent;

    public bool IsPointerOverGamePart {
        get {
            return m_currentPart != null;
        }
    }

    public void registerScreenTouchEvent(onScreenTouchDownDelegate touchDown, onScreenTouchUpDelegate touchUp, onScreenTouchDragDelegate touchDrag, onScreenDoubleTouchedDelegate doubleTouch) {
        _onScreenTouchDownEvent += touchDown;
        _onScreenTouchUpEvent += touchUp;
        _onScreenTouchDragEvent += touchDrag;
        _onScreenDoubleTouchedEvent += doubleTouch;
    }

    public void releaseScreenTouchEvent(onScreenTouchDownDelegate touchDown, onScreenTouchUpDelegate touchUp, onScreenTouchDragDelegate touchDrag, onScreenDoubleTouchedDelegate doubleTouch) {
        _onScreenTouchDownEvent -= touchDown;
        _onScreenTouchUpEvent -= touchUp;
        _onScreenTouchDragEvent -= touchDrag;
        _onScreenDoubleTouchedEvent -= doubleTouch;
    }

    public void update() {
        if (m_isMouseDown) {
            // Release goes to the part that took the press, even if the finger has moved off it,
            // and clearing it lets the next press start fresh.
            if (_isTouchUp()) {
                if (m_currentPart == null) {
                    if (_onScreenTouchUpEvent != null) {
                        _onScreenTouchUpEvent(_touchPos);
                    }
                } else {
                    m_currentPart.onMouseUp(_touchPos);
                    m_currentPart = null;
                }

                m_isMouseDown = false;
            } else {
                if (m_currentPart == null) {
                    if (_onScreenTouchDragEvent != null) {
                        _onScreenTouchDragEvent(_touchPos);
                    }
                } else {
                    m_currentPart.onMouseDrag(_touchPos);
                }
            }
        } else {
            if (_isTouchDown()) {
                m_isMouseDown = true;

                // Presses at 10.00 s and 10.20 s are 0.20 apart, within 0.25, so the double event
                // fires and part detection is skipped; m_currentPart stays null, so this press's
                // drag and release go to the screen callbacks. Resetting the time stops a third
                // quick press from counting again.
                if (m_lastTouchTime != 0 && (Time.realtimeSinceStartup - m_lastTouchTime) <= doubleTouchTime && _onScreenDoubleTouchedEvent != null) {
                    _onScreenDoubleTouchedEvent(_touchPos);

                    m_lastTouchTime = 0;
                    return;
                }

                m_lastTouchTime = Time.realtimeSinceStartup;

                // 2 means a part was hit, 1 means the screen callbacks own the press, and 0 drops
                // the press, so no drag or release follows.
                int type = _isPartTouched(ref m_currentPart);
                if (type == 2) {
                    m_currentPart.onMouseDown(_touchPos);
                } else if (type == 1) {
                    if (_onScreenTouchDownEvent != null) {
                        _onScreenTouchDownEvent(_touchPos);
                    }
                } else {
                    m_isMouseDown = false;
                }
            }
        }
    }

    Vector3 _touchPos {
        get {
            var worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            worldPos.z = 0f;
            return worldPos;
        }
    }

    void Update() {
        update();
    }

    /// <summary>
    /// Only a Began phase on touch 0 counts, and only when that finger is not over an EventSystem
    /// UI element.
    /// </summary>
    bool _isTouchDown() {
        if (GetComponent<GameSceneMaker>() != null) return false;

        if (Input.touchCount > 0) {
            if (Input.GetTouch(0).phase == TouchPhase.Began) {
                if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId) == false) {
                    return true;
                }
            }
        }
        return false;
    }

    bool _isTouchUp() {
        if (GetComponent<GameSceneMaker>() != null) return false;

        // Losing all touches also counts as a release, so a press never stays open after the
        // finger is gone.
        if (Input.touchCount == 0 || Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled) {
            return true;
        }
        return false;
    }

    int _isPartTouched(ref Part part) {
        part = null;
        switch (screenTouchMode) {
            case ScreenTouchMode.FirstPriority: return 1;
            case ScreenTouchMode.LeftCtrl_TwoFingers: 
                if(Input.GetKey(KeyCode.LeftControl) == true) {
                    return 1;
                }
                break;
        }

        // Among all 2D colliders on the ray, Goods are ranked by sorting layer value, then
        // sortingOrder, then smaller z; a Player or other part is kept only if nothing was picked
        // before it, and a Goods hit replaces it because Goods compete only with each other from a
        // floor of -9999. Two Goods on one layer with order 5 at z 0 and z -1: the one at -1 wins.
        var hits = Physics2D.GetRayIntersectionAll(Camera.main.ScreenPointToRay(Input.mousePosition));
        int maxLayerPriority = -9999;
        int maxLayerOrder = 0;
        float minDepth = 9999f;

        foreach (var hit in hits) {
            var p = hit.transform.GetComponent<Part>();
            if (p == null) continue;

            var player = p as Player;
            if (player != null) {
                if (part == null) {
                    part = p;
                }
                continue;
            }

            var goods = p as Goods;
            if (goods != null) {
                var render = hit.transform.GetComponent<SpriteRenderer>();
                // A Goods without a SpriteRenderer cannot be ranked and is skipped, not treated as
                // a plain part.
                if (render == null) {
                    continue;
                }

                var layerValue = SortingLayer.GetLayerValueFromID(render.sortingLayerID);
                if (layerValue > maxLayerPriority) {
                    maxLayerPriority = layerValue;
                    maxLayerOrder = render.sortingOrder;
                    minDepth = hit.transform.position.z;
                    part = p;
                } else if (layerValue == maxLayerPriority) {
                    if (render.sortingOrder > maxLayerOrder) {
                        maxLayerPriority = layerValue;
                        maxLayerOrder = render.sortingOrder;
                        minDepth = hit.transform.position.z;
                        part = p;
                    } else if (render.sortingOrder == maxLayerOrder) {
                        if (hit.transform.position.z < minDepth) {
                            maxLayerPriority = layerValue;
                            maxLayerOrder = render.sortingOrder;
                            minDepth = hit.transform.position.z;
                            part = p;
                        }
                    }
                }
            } else if (part == null) {
                part = p;
            }
        }

        // In LastPriority, or the default mode without Ctrl, a press on empty space returns 0 and
        // reaches no screen callback.
        return part == null ? 0 : 2;
    }
}
