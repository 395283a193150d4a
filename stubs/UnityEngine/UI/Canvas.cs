// Stand-in for the Unity engine: Canvas. A root screen-space canvas drives its RectTransform as Unity does: it
// covers the screen, in canvas units of Screen.width/height divided by scaleFactor.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_RenderMode;
        [SerializeField] Camera m_Camera;
        [SerializeField] bool m_OverrideSorting;
        [SerializeField] int m_SortingOrder;
        [SerializeField] string m_SortingLayerName = "Default";
        [SerializeField] float m_PlaneDistance = 100;
        [SerializeField] float m_ScaleFactor = 1;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
        public float planeDistance { get { return m_PlaneDistance; } set { m_PlaneDistance = value; } }

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value > 0 ? value : 1; refresh(); }
        }

        // The nearest enabled canvas above this one, or null.
        internal Canvas parentCanvas
        {
            get
            {
                for (Transform t = transform == null ? null : transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.gameObject.GetComponent<Canvas>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        public bool isRootCanvas { get { return parentCanvas == null; } }

        public Canvas rootCanvas
        {
            get
            {
                Canvas c = this;
                for (Canvas p = parentCanvas; p != null; p = p.parentCanvas) c = p;
                return c;
            }
        }

        // The canvas whose sortingOrder places this one: itself when it is a root or overrides sorting.
        internal Canvas sortingCanvas
        {
            get
            {
                Canvas p = parentCanvas;
                return p == null || m_OverrideSorting ? this : p.sortingCanvas;
            }
        }

        internal bool coversScreen { get { return m_RenderMode != RenderMode.WorldSpace; } }

        internal void refresh()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null || !coversScreen || !isRootCanvas) return;
            // Only the rectangle is driven here; Unity also sets a root canvas's localScale to
            // scaleFactor and centres it on the screen.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width, Screen.height) / m_ScaleFactor;
        }

        void Awake() { refresh(); }
        void Update() { refresh(); }
    }
}
