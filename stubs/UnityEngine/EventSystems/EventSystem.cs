// Stand-in for the Unity engine: EventSystem, with the part of Unity's input module and graphic raycaster that the
// host drives. The host calls the internal entry points: pointerAt (the pointer moved: enter/exit), tap (a touch at a
// screen point: the UI object under it gets down, up and click), pointerDown/pointerUp/click (on a given object). The
// raycast places each RectTransform from its anchors, sizeDelta, pivot, anchoredPosition (localPosition) and
// localScale inside its root Canvas, which covers the screen (or, in world space, is seen through its camera).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static EventSystem s_current;
        internal static GameObject s_selected;
        static bool s_selecting;
        static bool s_hasPointer;
        static PointerEventData s_pointer;

        public static EventSystem current
        {
            get { return s_current != null ? s_current : null; }
            set { s_current = value; }
        }

        void Awake()
        {
            if (s_current == null) s_current = this;
        }

        void OnDestroy()
        {
            if (ReferenceEquals(s_current, this))
                s_current = FindObjectsOfType<EventSystem>().FirstOrDefault(e => !ReferenceEquals(e, this) && e.m_awoken);
        }

        public GameObject currentSelectedGameObject { get { return s_selected != null ? s_selected : null; } }

        public void SetSelectedGameObject(GameObject selected) { select(selected, null); }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { select(selected, pointer); }

        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }

        // Whether the last pointer position is over a UI object that takes raycasts (one pointer is kept, whatever the id).
        public bool IsPointerOverGameObject(int pointerId)
        {
            return s_hasPointer && raycastUI(pointer.position) != null;
        }

        static PointerEventData pointer
        {
            get
            {
                if (s_pointer == null) s_pointer = new PointerEventData(current) { pointerId = -1 };
                return s_pointer;
            }
        }

        // Moves the selection, sending deselect to the old object and select to the new one.
        internal static void select(GameObject selected, BaseEventData eventData)
        {
            if (s_selecting || s_selected == selected) return;
            s_selecting = true;
            try
            {
                BaseEventData data = eventData ?? new BaseEventData(current);
                GameObject old = s_selected;
                ExecuteEvents.Execute(old, data, ExecuteEvents.deselectHandler);
                s_selected = selected;
                ExecuteEvents.Execute(selected, data, ExecuteEvents.selectHandler);
            }
            finally { s_selecting = false; }
        }

        static GameObject commonRoot(GameObject a, GameObject b)
        {
            if (a == null || b == null) return null;
            for (Transform t = a.transform; t != null; t = t.parent)
                if (b.transform.IsChildOf(t)) return t.gameObject;
            return null;
        }

        // The pointer moved to a screen point: pointer exit for the objects it left, pointer enter for those it entered.
        internal static void pointerAt(Vector2 screenPos)
        {
            PointerEventData data = pointer;
            data.delta = s_hasPointer ? screenPos - data.position : Vector2.zero;
            data.position = screenPos;
            s_hasPointer = true;
            GameObject target = raycastUI(screenPos);
            if (data.pointerEnter == target && target != null) return;
            GameObject root = commonRoot(data.pointerEnter, target);
            if (data.pointerEnter != null)
                for (Transform t = data.pointerEnter.transform; t != null && (root == null || t != root.transform); t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
                    data.hovered.Remove(t.gameObject);
                }
            data.hovered.RemoveAll(g => g == null);
            data.pointerEnter = target;
            if (target != null)
                for (Transform t = target.transform; t != null && (root == null || t != root.transform); t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
                    data.hovered.Add(t.gameObject);
                }
        }

        // A press on target (null: on nothing): the selection is dropped unless the target takes it, then pointer down
        // goes up the hierarchy; the object that took it, or else the one that would take a click, is pressed.
        internal static void pointerDown(GameObject target, Vector2 pos)
        {
            PointerEventData data = pointer;
            data.Reset();
            data.position = pos;
            data.pressPosition = pos;
            data.delta = Vector2.zero;
            data.button = PointerEventData.InputButton.Left;
            data.eligibleForClick = true;
            s_hasPointer = true;
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(target) != s_selected) select(null, data);
            GameObject pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            if (pressed == null) pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            float time = Time.realtimeSinceStartup;
            if (pressed != null && pressed == data.lastPress && time - data.clickTime < 0.3f) data.clickCount++;
            else data.clickCount = 1;
            data.clickTime = time;
            data.pointerPress = pressed;
            data.rawPointerPress = target;
        }

        // The release over target: pointer up to the pressed object, then a click if target's click handler is it.
        internal static void pointerUp(GameObject target, Vector2 pos)
        {
            PointerEventData data = pointer;
            data.Reset();
            data.position = pos;
            s_hasPointer = true;
            GameObject pressed = data.pointerPress;
            ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerUpHandler);
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            if (pressed != null && pressed == clickHandler && data.eligibleForClick)
                ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerClickHandler);
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
        }

        internal static void click(GameObject target, Vector2 pos)
        {
            pointerDown(target, pos);
            pointerUp(target, pos);
        }

        internal static void tap(Vector2 screenPos)
        {
            pointerAt(screenPos);
            GameObject target = raycastUI(screenPos);
            pointerDown(target, screenPos);
            pointerUp(target, screenPos);
        }

        // The screen point at the centre of a UI object on a screen canvas (the host clicks there); zero for others.
        internal static Vector2 screenCenter(GameObject go)
        {
            RectTransform rt = go.transform as RectTransform;
            Canvas canvas = go.GetComponentInParent<Canvas>();
            if (rt == null || canvas == null || !canvas.rootCanvas.coversScreen || canvasPoint(canvas.rootCanvas, Vector2.zero) == null) return Vector2.zero;
            Canvas root = canvas.rootCanvas;
            Vector2 o, s;
            place(rt, root.transform, out o, out s);
            Vector2 c = o + Vector2.Scale(s, rt.rect.center);
            return (c - ((RectTransform)root.transform).rect.min) * root.scaleFactor;
        }

        // The screen point in the local space of a root canvas, or null when the canvas cannot be seen.
        static Vector2? canvasPoint(Canvas root, Vector2 screen)
        {
            if (root.coversScreen)
            {
                CanvasScaler scaler = root.GetComponent<CanvasScaler>();
                if (scaler != null && scaler.isActiveAndEnabled) scaler.handle();
                else root.refresh();
                RectTransform rt = root.transform as RectTransform;
                if (rt == null) return null;
                return rt.rect.min + screen / root.scaleFactor;
            }
            Camera cam = root.worldCamera != null ? root.worldCamera : Camera.main;
            if (cam == null) return null;
            Ray ray = cam.ScreenPointToRay(new Vector3(screen.x, screen.y, 0));
            Vector3 normal = root.transform.forward;
            float facing = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(facing) < 1e-6f) return null;
            Vector3 world = ray.GetPoint(Vector3.Dot(root.transform.position - ray.origin, normal) / facing);
            return (Vector2)root.transform.InverseTransformPoint(world);
        }

        // Maps t's local space into root's: p_root = origin + scale * p_local.
        static void place(Transform t, Transform root, out Vector2 origin, out Vector2 scale)
        {
            if (t == root || t.parent == null) { origin = Vector2.zero; scale = Vector2.one; return; }
            Vector2 po, ps;
            place(t.parent, root, out po, out ps);
            Vector2 local = t.localPosition;
            RectTransform rt = t as RectTransform, prt = t.parent as RectTransform;
            if (rt != null && prt != null)
            {
                Rect pr = prt.rect;
                Vector2 a = new Vector2(Mathf.LerpUnclamped(rt.anchorMin.x, rt.anchorMax.x, rt.pivot.x),
                                        Mathf.LerpUnclamped(rt.anchorMin.y, rt.anchorMax.y, rt.pivot.y));
                local = pr.min + Vector2.Scale(pr.size, a) + rt.anchoredPosition;
            }
            origin = po + Vector2.Scale(ps, local);
            scale = Vector2.Scale(ps, t.localScale);
        }

        static bool contains(RectTransform rt, Transform root, Vector2 p)
        {
            Vector2 o, s;
            place(rt, root, out o, out s);
            Rect r = rt.rect;
            Vector2 a = o + Vector2.Scale(s, r.min), b = o + Vector2.Scale(s, r.max);
            return p.x >= Mathf.Min(a.x, b.x) && p.x <= Mathf.Max(a.x, b.x) && p.y >= Mathf.Min(a.y, b.y) && p.y <= Mathf.Max(a.y, b.y);
        }

        // The topmost active Graphic with raycastTarget under an enabled Canvas at a screen point: screen-space canvases
        // before world-space ones, then the highest sortingOrder, then the last in hierarchy order.
        internal static GameObject raycastUI(Vector2 screenPoint)
        {
            Dictionary<Canvas, Vector2?> points = new Dictionary<Canvas, Vector2?>();
            GameObject best = null;
            bool bestScreen = false;
            int bestOrder = int.MinValue;
            foreach (GameObject go in Engine.liveObjects().ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Graphic g in go.m_components.OfType<Graphic>())
                {
                    if (g.m_destroyed || !g.isActiveAndEnabled || !g.raycastTarget || g.rectTransform == null) continue;
                    Canvas canvas = g.canvas;
                    if (canvas == null) continue;
                    Canvas root = canvas.rootCanvas;
                    Vector2? p;
                    if (!points.TryGetValue(root, out p)) points[root] = p = canvasPoint(root, screenPoint);
                    if (p == null || !contains(g.rectTransform, root.transform, p.Value)) continue;
                    bool screen = root.coversScreen;
                    int order = canvas.sortingCanvas.sortingOrder;
                    if (best != null && (bestScreen && !screen || bestScreen == screen && order < bestOrder)) continue;
                    best = go;
                    bestScreen = screen;
                    bestOrder = order;
                    break;
                }
            }
            return best;
        }
    }
}
