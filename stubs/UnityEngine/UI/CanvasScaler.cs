// Stand-in for the Unity engine: UnityEngine.UI CanvasScaler, which sets its root canvas's scaleFactor each frame.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] float m_ReferencePixelsPerUnit = 100;
        [SerializeField] float m_ScaleFactor = 1;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

        // The scale factor this scaler gives its canvas for the current screen, as Unity works it out.
        internal float computeScaleFactor()
        {
            // ConstantPhysicalSize also returns the fixed scaleFactor here, while Unity derives it
            // from the screen's DPI.
            if (m_UiScaleMode != ScaleMode.ScaleWithScreenSize) return m_ScaleFactor;
            float w = Screen.width, h = Screen.height;
            float rw = m_ReferenceResolution.x, rh = m_ReferenceResolution.y;
            if (rw <= 0 || rh <= 0 || w <= 0 || h <= 0) return 1;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand: return Mathf.Min(w / rw, h / rh);
                case ScreenMatchMode.Shrink: return Mathf.Max(w / rw, h / rh);
                default:
                    float logW = Mathf.Log(w / rw, 2), logH = Mathf.Log(h / rh, 2);
                    return Mathf.Pow(2, Mathf.LerpUnclamped(logW, logH, m_MatchWidthOrHeight));
            }
        }

        internal void handle()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
            canvas.scaleFactor = computeScaleFactor();
        }

        void Awake() { handle(); }
        void Update() { handle(); }
    }
}
