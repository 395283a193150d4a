/*
 * Turns UI pointer down, up and click callbacks into parameterless delegates on a per-object
 * component. Get reuses the object's listener or adds one, so every caller shares it and adds
 * handlers with +=.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// UI点击事件监听：按下、抬起、点击
/// </summary>
public class EventTriggerListener : EventTrigger {
    public delegate void VoidDelegate();

    public VoidDelegate onClick;
    public VoidDelegate onDown;
    public VoidDelegate onUp;

    public static EventTriggerListener Get(GameObject go) {
        EventTriggerListener listener = go.GetComponent<EventTriggerListener>();
        if (listener == null) {
            listener = go.AddComponent<EventTriggerListener>();
        }
        return listener;
    }

    public override void OnPointerClick(PointerEventData eventData) {
        if (onClick != null) {
            onClick();
        }
    }

    public override void OnPointerDown(PointerEventData eventData) {
        if (onDown != null) {
            onDown();
        }
    }

    public override void OnPointerUp(PointerEventData eventData) {
        if (onUp != null) {
            onUp();
        }
    }

    /// <summary>
    /// Removes every handler on this object, including ones that other callers added.
    /// </summary>
    public void release() {
        onClick = null;
        onDown = null;
        onUp = null;
    }
}
