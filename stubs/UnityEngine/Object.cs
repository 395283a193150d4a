// Stand-in for the Unity engine: Object, the base of every engine object (identity, Unity's null, Destroy, Instantiate).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] string m_name;

        public virtual string name
        {
            get { return m_name ?? ""; }
            set { m_name = value; }
        }

        internal static bool isNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = isNull(a), bn = isNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !isNull(o);
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (ReferenceEquals(o, null) && other != null) return false;
            return this == o;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public int GetInstanceID()
        {
            // The runtime hash code is not guaranteed to differ between objects, unlike Unity's
            // instance ID, which is unique for each object while it exists.
            return base.GetHashCode();
        }

        // Destroy takes effect at the end of the current frame, as in Unity.
        public static void Destroy(Object obj)
        {
            if (isNull(obj)) return;
            Engine.queueDestroy(obj, 0);
        }

        public static void Destroy(Object obj, float t)
        {
            if (isNull(obj)) return;
            Engine.queueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (isNull(obj)) return;
            Engine.destroyNow(obj);
        }

        /// <summary>
        /// The body is empty here, unlike Unity, which moves the object out of the scene so that it
        /// survives a scene load.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static Object Instantiate(Object original)
        {
            return Cloner.instantiate(original, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.instantiate(original, position, rotation);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            Object o = Cloner.instantiate(original, null, null);
            Cloner.transformOf(o).SetParent(parent, false);
            return o;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.instantiate(original, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.instantiate(original, position, rotation);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            return FindObjectsOfType(type).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        }

        // Only active objects of the running scene, as Unity does.
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in Engine.liveObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type == typeof(GameObject)) { found.Add(go); continue; }
                foreach (Component c in go.m_components)
                    if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }
    }
}
