// Stand-in for the Unity engine: serialization rules and Instantiate, a deep copy of an object tree with the
// references inside the tree pointed at the copies, then Awake on the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        // The fields Unity keeps: public or [SerializeField], not static, readonly or [NonSerialized],
        // of a type that Unity serializes.
        internal static FieldInfo[] serializedFields(Type type)
        {
            FieldInfo[] result;
            if (s_fields.TryGetValue(type, out result)) return result;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                        && isSerializable(f.FieldType))
                        list.Add(f);
            s_fields[type] = result = list.ToArray();
            return result;
        }

        internal static bool isSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && isSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return isSerializable(t.GetGenericArguments()[0]);
            if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return true;
            return t.IsSerializable && (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null);
        }

        internal static Transform transformOf(Object o)
        {
            GameObject go = o as GameObject;
            return go != null ? go.transform : ((Component)o).transform;
        }

        internal static Object instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            if (Object.isNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject;
            Component comp = original as Component;
            // Only a GameObject copy gets "(Clone)" added to its name here; Unity adds it to every
            // instantiated object, ScriptableObjects included.
            if (go == null && comp == null) return (Object)copyValue(original, original.GetType(), new Dictionary<Object, Object>(), 0, true);
            if (go == null) go = comp.gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = cloneTrees(new[] { go }, map)[0];
            clone.name = go.name + "(Clone)";
            clone.transform.position = position ?? go.transform.position;
            clone.transform.rotation = rotation ?? go.transform.rotation;
            clone.transform.localScale = go.transform.localScale;
            goLive(new[] { clone });
            return comp == null ? (Object)clone : map[comp];
        }

        // The roots of a view made live together, so that references between them hold (a scene).
        internal static GameObject[] instantiateAll(GameObject[] roots)
        {
            GameObject[] clones = cloneTrees(roots, new Dictionary<Object, Object>());
            goLive(clones);
            return clones;
        }

        static void goLive(GameObject[] clones)
        {
            foreach (GameObject c in clones)
            {
                c.m_isTemplate = false;
                Engine.registerRoot(c);
            }
            foreach (GameObject c in clones)
                if (c.activeInHierarchy) Engine.awakeTree(c);
        }

        static GameObject[] cloneTrees(GameObject[] roots, Dictionary<Object, Object> map)
        {
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject[] clones = roots.Select(r => cloneObject(r, null, map, pairs)).ToArray();
            foreach (KeyValuePair<Component, Component> p in pairs)
                foreach (FieldInfo f in serializedFields(p.Key.GetType()))
                    f.SetValue(p.Value, copyValue(f.GetValue(p.Key), f.FieldType, map, 0, false));
            return clones;
        }

        static GameObject cloneObject(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject dst = new GameObject(src.name, true);
            dst.m_activeSelf = src.m_activeSelf;
            dst.tag = src.tag;
            dst.layer = src.layer;
            map[src] = dst;
            if (src.transform is RectTransform) dst.makeRectTransform();
            Transform st = src.transform, dt = dst.transform;
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            if (parent != null)
            {
                dt.m_parent = parent;
                parent.m_children.Add(dt);
            }
            foreach (Component c in src.m_components)
            {
                Component d = c is Transform ? dt : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform)) dst.attach(d);
                map[c] = d;
                pairs.Add(new KeyValuePair<Component, Component>(c, d));
            }
            foreach (Transform child in st.m_children)
                cloneObject(child.gameObject, dt, map, pairs);
            return dst;
        }

        // Unity keeps no null in a serialized field of a string, array, List or serializable class: it loads an
        // empty one (nested classes down to its depth limit of 7).
        static object emptyValue(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (depth >= 7 || t.IsValueType || typeof(Object).IsAssignableFrom(t) || !isSerializable(t)) return null;
            object o = Activator.CreateInstance(t, true);
            foreach (FieldInfo f in serializedFields(t))
                if (f.GetValue(o) == null) f.SetValue(o, emptyValue(f.FieldType, depth + 1));
            return o;
        }

        static object copyValue(object v, Type declared, Dictionary<Object, Object> map, int depth, bool copyTop)
        {
            if (v == null) return emptyValue(declared, depth);
            Type t = v.GetType();
            Object o = v as Object;
            if (o != null && !copyTop)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (t.IsPrimitive || t.IsEnum || v is string || depth > 10) return v;
            if (t.IsArray)
            {
                Array src = (Array)v;
                Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) dst.SetValue(copyValue(src.GetValue(i), t.GetElementType(), map, depth + 1, false), i);
                return dst;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList dst = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) dst.Add(copyValue(e, t.GetGenericArguments()[0], map, depth + 1, false));
                return dst;
            }
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return v;
            object copy = t.IsValueType ? v : FormatterServices.GetUninitializedObject(t);
            if (!t.IsValueType)
            {
                ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (ctor != null) copy = ctor.Invoke(null);
            }
            foreach (FieldInfo f in serializedFields(t))
                f.SetValue(copy, copyValue(f.GetValue(v), f.FieldType, map, depth + 1, false));
            return copy;
        }
    }
}
