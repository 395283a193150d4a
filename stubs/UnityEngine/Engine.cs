// Stand-in for the Unity engine: the player loop that the host drives (live objects, Awake/Start/Update/OnGUI,
// coroutines, deferred Destroy and OnDestroy, OnApplicationQuit). Messages are found by name on the class and
// its base classes, private ones too, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        static readonly List<GameObject> s_roots = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        internal static bool quitRequested;

        internal static void registerRoot(GameObject go)
        {
            if (!go.m_isTemplate && !s_roots.Contains(go)) s_roots.Add(go);
        }

        internal static void unregisterRoot(GameObject go)
        {
            s_roots.Remove(go);
        }

        // Every live object, roots in the order they were made, each depth first.
        internal static IEnumerable<GameObject> liveObjects()
        {
            foreach (GameObject root in s_roots.ToArray())
                foreach (GameObject go in root.subtree(true))
                    yield return go;
        }

        static IEnumerable<Component> liveComponents()
        {
            return liveObjects().SelectMany(go => go.m_components.ToArray());
        }

        static MethodInfo message(Type type, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
            MethodInfo m;
            if (s_messages.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && t != typeof(Component) && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                                null, Type.EmptyTypes, null);
            s_messages[key] = m;
            return m;
        }

        internal static bool hasMessage(Component c, string name)
        {
            return message(c.GetType(), name) != null;
        }

        // Calls a message; an exception is logged and the frame goes on, as in Unity.
        internal static void send(Component c, string name)
        {
            MethodInfo m = message(c.GetType(), name);
            if (m == null) return;
            try
            {
                object r = m.Invoke(c, null);
                IEnumerator routine = r as IEnumerator;
                if (routine != null && c is MonoBehaviour) startCoroutine((MonoBehaviour)c, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void awake(Component c)
        {
            if (c.m_awoken) return;
            c.m_awoken = true;
            send(c, "Awake");
        }

        internal static void awakeTree(GameObject go)
        {
            foreach (GameObject o in go.subtree(false).ToArray())
                foreach (Component c in o.m_components.ToArray())
                    if (!c.m_destroyed && o.activeInHierarchy) awake(c);
        }

        static bool runs(Component c)
        {
            Behaviour b = c as Behaviour;
            return b != null && !b.m_destroyed && b.m_awoken && b.isActiveAndEnabled;
        }

        // One frame: Start for what has not started, Update, coroutines, OnGUI, then the Destroy calls.
        internal static void frame(float deltaTime)
        {
            Time.advance(deltaTime);
            foreach (Component c in liveComponents().ToArray())
            {
                if (!runs(c) || c.m_started) continue;
                c.m_started = true;
                send(c, "Start");
            }
            foreach (Component c in liveComponents().ToArray())
                if (runs(c) && c.m_started) send(c, "Update");
            stepCoroutines(deltaTime);
            foreach (Component c in liveComponents().ToArray())
                if (runs(c) && c.m_started) send(c, "LateUpdate");
            foreach (Component c in liveComponents().ToArray())
                if (runs(c) && c.m_started) send(c, "OnGUI");
            processDestroyQueue(deltaTime);
        }

        internal static void queueDestroy(Object obj, float delay)
        {
            s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, delay));
        }

        static void processDestroyQueue(float deltaTime)
        {
            List<KeyValuePair<Object, float>> due = new List<KeyValuePair<Object, float>>();
            for (int i = 0; i < s_destroyQueue.Count; i++)
            {
                KeyValuePair<Object, float> e = s_destroyQueue[i];
                if (e.Value <= 0) due.Add(e);
                else s_destroyQueue[i] = new KeyValuePair<Object, float>(e.Key, e.Value - deltaTime);
            }
            s_destroyQueue.RemoveAll(e => e.Value <= 0);
            foreach (KeyValuePair<Object, float> e in due) destroyNow(e.Key);
        }

        internal static void destroyNow(Object obj)
        {
            if (Object.isNull(obj)) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null)
            {
                foreach (GameObject o in go.subtree(true).ToArray())
                    foreach (Component c in o.m_components.ToArray())
                        destroyComponent(c);
                foreach (GameObject o in go.subtree(true).ToArray()) o.m_destroyed = true;
                Transform parent = go.m_transform.m_parent;
                if (parent != null) parent.m_children.Remove(go.m_transform);
                else unregisterRoot(go);
            }
            else if (comp != null)
            {
                if (comp is Transform) return;
                destroyComponent(comp);
                if (comp.m_gameObject != null) comp.m_gameObject.m_components.Remove(comp);
            }
            else obj.m_destroyed = true;
        }

        static void destroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            if (c.m_awoken) send(c, "OnDestroy");
            c.m_destroyed = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) stopCoroutines(mb);
        }

        internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { m_owner = owner };
            co.m_stack.Push(routine);
            s_coroutines.Add(co);
            stepCoroutine(co, 0);
            return co;
        }

        internal static void stopCoroutine(Coroutine co)
        {
            if (co == null) return;
            co.m_done = true;
            s_coroutines.Remove(co);
        }

        internal static void stopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_coroutines.Where(c => c.m_owner == (object)owner).ToArray()) stopCoroutine(co);
        }

        static void stepCoroutines(float deltaTime)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done) continue;
                // A coroutine stops with its object, and when the object is made inactive.
                if (Object.isNull(co.m_owner) || !co.m_owner.gameObject.activeInHierarchy) { stopCoroutine(co); continue; }
                stepCoroutine(co, deltaTime);
            }
        }

        static void stepCoroutine(Coroutine co, float deltaTime)
        {
            if (co.m_waitSeconds > 0)
            {
                co.m_waitSeconds -= deltaTime;
                if (co.m_waitSeconds > 0) return;
            }
            CustomYieldInstruction cy = co.m_waitFor as CustomYieldInstruction;
            Coroutine inner = co.m_waitFor as Coroutine;
            if ((cy != null && cy.keepWaiting) || (inner != null && !inner.m_done)) return;
            co.m_waitFor = null;
            while (co.m_stack.Count > 0)
            {
                IEnumerator top = co.m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); stopCoroutine(co); return; }
                if (!more) { co.m_stack.Pop(); continue; }
                object y = top.Current;
                WaitForSeconds w = y as WaitForSeconds;
                if (w != null) { co.m_waitSeconds = w.m_Seconds; return; }
                if (y is CustomYieldInstruction || y is Coroutine) { co.m_waitFor = y; return; }
                IEnumerator nested = y as IEnumerator;
                if (nested != null) { co.m_stack.Push(nested); continue; }
                return;
            }
            stopCoroutine(co);
        }

        // The end of the program: OnApplicationQuit on every live script, then everything is destroyed.
        internal static void quit()
        {
            foreach (Component c in liveComponents().ToArray())
                if (c is MonoBehaviour && c.m_awoken) send(c, "OnApplicationQuit");
            clear();
        }

        internal static void clear()
        {
            foreach (GameObject root in s_roots.ToArray()) destroyNow(root);
            s_roots.Clear();
            s_destroyQueue.Clear();
            s_coroutines.Clear();
        }
    }
}
