// Stand-in for the Unity engine: GameObject (components, activation, tags and layers).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> m_components = new List<Component>();
        [NonSerialized] internal Transform m_transform;
        [NonSerialized] internal bool m_activeSelf = true;
        // A view loaded by Resources is a template: it does not run until it is instantiated.
        [NonSerialized] internal bool m_isTemplate;
        [NonSerialized] string m_tag = "Untagged";
        [NonSerialized] int m_layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool template)
        {
            this.name = name;
            m_isTemplate = template;
            m_transform = new Transform();
            attach(m_transform);
            if (!template) Engine.registerRoot(this);
        }

        internal void attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
        }

        // Replaces the plain Transform by a RectTransform, keeping its place in the hierarchy.
        internal RectTransform makeRectTransform()
        {
            RectTransform rt = m_transform as RectTransform;
            if (rt != null) return rt;
            rt = new RectTransform();
            Transform old = m_transform;
            rt.copyFrom(old);
            m_components[m_components.IndexOf(old)] = rt;
            rt.m_gameObject = this;
            m_transform = rt;
            old.m_gameObject = null;
            old.m_destroyed = true;
            return rt;
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }

        public string tag
        {
            get { return m_tag; }
            // Any string is accepted here, unlike Unity, which throws when the tag is not defined
            // in the project's tag list.
            set { m_tag = value; }
        }

        public int layer
        {
            get { return m_layer; }
            // Any int is kept here, unlike Unity, which logs an error and rejects a layer outside
            // 0 to 31.
            set { m_layer = value; }
        }

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                    if (!t.gameObject.m_activeSelf) return false;
                return true;
            }
        }

        internal bool isLive
        {
            get { return !m_destroyed && !m_transform.root.gameObject.m_isTemplate; }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            m_activeSelf = value;
            if (value && isLive) Engine.awakeTree(this);
        }

        public bool CompareTag(string tag)
        {
            return m_tag == tag;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
                if (c is T) return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            return m_components.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject go in subtree(includeInactive))
            {
                T c = go.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            foreach (GameObject go in subtree(includeInactive))
                found.AddRange(go.m_components.OfType<T>());
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        // Depth first, the object itself first; inactive objects (and so their children) are skipped
        // unless asked for, as Unity does.
        internal IEnumerable<GameObject> subtree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in m_transform.m_children.ToArray())
            {
                if (!includeInactive && !child.gameObject.m_activeSelf) continue;
                foreach (GameObject go in child.gameObject.subtree(includeInactive))
                    yield return go;
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (type == typeof(RectTransform)) return makeRectTransform();
            if (type == typeof(Transform)) return m_transform;
            Component c = (Component)Activator.CreateInstance(type, true);
            attach(c);
            if (isLive && activeInHierarchy) Engine.awake(c);
            return c;
        }

        public static GameObject FindWithTag(string tag)
        {
            // A tag that is not defined gives null in this stub, unlike Unity, which throws.
            return Engine.liveObjects().FirstOrDefault(go => go.activeInHierarchy && go.m_tag == tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindWithTag(tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.liveObjects().Where(go => go.activeInHierarchy && go.m_tag == tag).ToArray();
        }

        public static GameObject Find(string name)
        {
            return Engine.liveObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == name);
        }
    }
}
