// Stand-in for the Unity engine: renderers, materials, shaders and lights; nothing is drawn, what is set is kept.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] int m_SortingOrder;
        [SerializeField] int m_SortingLayerID;
        [SerializeField] Material m_Material;
        [NonSerialized] bool m_ownMaterial;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }

        // An unknown name puts the renderer on the "Default" layer, as in Unity.
        public string sortingLayerName
        {
            get { return SortingLayer.IDToName(m_SortingLayerID); }
            set { m_SortingLayerID = SortingLayer.NameToID(value); }
        }

        public Material sharedMaterial
        {
            get { return m_Material; }
            set { m_Material = value; m_ownMaterial = false; }
        }

        // Reading it gives this renderer its own copy of the shared material, as in Unity.
        public Material material
        {
            get
            {
                if (m_Material != null && !m_ownMaterial)
                {
                    m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                    m_ownMaterial = true;
                }
                return m_Material;
            }
            set { m_Material = value; m_ownMaterial = true; }
        }

        public virtual Bounds bounds
        {
            // Unity computes this box from the rendered geometry; this stub gives a box of zero
            // size at the object's position.
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        // The world box around the given local corners.
        internal Bounds worldBounds(Vector3 min, Vector3 max)
        {
            Bounds b = new Bounds(transform.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
            return b;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        static Material s_default;

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;

        internal SpriteRenderer()
        {
            if (s_default == null) s_default = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
            sharedMaterial = s_default;
        }

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }

        // The sprite's box placed by the transform; a point at the object's position without a sprite.
        public override Bounds bounds
        {
            get
            {
                if (m_Sprite == null) return base.bounds;
                Bounds local = m_Sprite.bounds;
                return worldBounds(local.min, local.max);
            }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = { Vector3.zero, Vector3.forward };
        [SerializeField] bool m_UseWorldSpace = true;

        public bool useWorldSpace { get { return m_UseWorldSpace; } set { m_UseWorldSpace = value; } }

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }

        public void SetVertexCount(int count) { positionCount = count; }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.GetPosition index out of bounds!"); return Vector3.zero; }
            return m_Positions[index];
        }

        public override Bounds bounds
        {
            get
            {
                if (m_Positions.Length == 0) return base.bounds;
                Vector3 world(Vector3 p) { return m_UseWorldSpace ? p : transform.TransformPoint(p); }
                Bounds b = new Bounds(world(m_Positions[0]), Vector3.zero);
                // Only the bare positions are enclosed here; Unity's bounds also take in the
                // line's width.
                foreach (Vector3 p in m_Positions) b.Encapsulate(world(p));
                return b;
            }
        }
    }

    public class Material : Object
    {
        [SerializeField] Shader m_Shader;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] List<string> m_FloatNames = new List<string>();
        [SerializeField] List<float> m_FloatValues = new List<float>();

        // A blank material, for a placeholder.
        internal Material() : this(Shader.Find("Hidden/Placeholder")) { }

        public Material(Shader shader)
        {
            m_Shader = shader;
        }

        public Material(Material source)
        {
            if (isNull(source)) throw new ArgumentNullException("source");
            name = source.name;
            m_Shader = source.m_Shader;
            m_Color = source.m_Color;
            m_FloatNames.AddRange(source.m_FloatNames);
            m_FloatValues.AddRange(source.m_FloatValues);
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }

        public void SetFloat(string propertyName, float value)
        {
            int i = m_FloatNames.IndexOf(propertyName);
            if (i >= 0) m_FloatValues[i] = value;
            else { m_FloatNames.Add(propertyName); m_FloatValues.Add(value); }
        }

        public float GetFloat(string propertyName)
        {
            int i = m_FloatNames.IndexOf(propertyName);
            return i >= 0 ? m_FloatValues[i] : 0f;
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        internal Shader() { }

        // There are no shader files: every name gives its own blank shader, the same one each time.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader s;
            // Unity returns null for a shader name it does not know; this stub never does so for a
            // non-null name.
            if (!s_shaders.TryGetValue(name, out s) || isNull(s)) s_shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public sealed class Light : Behaviour
    {
        [SerializeField] float m_Intensity = 1f;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] float m_Range = 10f;

        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float range { get { return m_Range; } set { m_Range = value; } }
    }
}
