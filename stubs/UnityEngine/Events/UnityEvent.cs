// Stand-in for the Unity engine: UnityEngine.Events (UnityAction delegates, UnityEvent with persistent and runtime listeners).
//
// A persistent call is what the Unity inspector wires: a target object and a method name, kept in the serialized
// m_PersistentCalls list, so a view can write
//   onClick = {m_PersistentCalls = [{m_Target = &Root/Obj; m_MethodName = "onBackButtonClicked"}]}
// When the target is a GameObject (a view reference to an Object field is the GameObject), the method is looked up
// on the GameObject itself, then on its components. m_Mode picks the arguments as Unity does: EventDefined (the
// default) passes the event's arguments to a method that takes them, or calls a method that takes none; Void calls
// a method without arguments; Object/Int/Float/String/Bool pass the static argument in m_Arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    [Serializable]
    public class ArgumentCache
    {
        [SerializeField] internal Object m_ObjectArgument;
        [SerializeField] internal int m_IntArgument;
        [SerializeField] internal float m_FloatArgument;
        [SerializeField] internal string m_StringArgument;
        [SerializeField] internal bool m_BoolArgument;

        public Object unityObjectArgument { get { return m_ObjectArgument; } set { m_ObjectArgument = value; } }
        public int intArgument { get { return m_IntArgument; } set { m_IntArgument = value; } }
        public float floatArgument { get { return m_FloatArgument; } set { m_FloatArgument = value; } }
        public string stringArgument { get { return m_StringArgument; } set { m_StringArgument = value; } }
        public bool boolArgument { get { return m_BoolArgument; } set { m_BoolArgument = value; } }
    }

    [Serializable]
    public class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal PersistentListenerMode m_Mode;
        [SerializeField] internal ArgumentCache m_Arguments = new ArgumentCache();

        public Object target { get { return m_Target; } }
        public string methodName { get { return m_MethodName; } }
        public PersistentListenerMode mode { get { return m_Mode; } set { m_Mode = value; } }
        public ArgumentCache arguments { get { return m_Arguments; } }

        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // The objects the method may live on: the target, then (for a GameObject, or a component that lacks the
        // method) the GameObject and its components.
        IEnumerable<object> candidates()
        {
            // Unity calls a persistent method only on the stored target object, but this stub goes
            // on to try the target's GameObject and that GameObject's other components, in
            // component order. So a call can resolve to a method on a sibling component that Unity
            // would never reach.
            yield return m_Target;
            Component c = m_Target as Component;
            GameObject go = c != null ? c.gameObject : m_Target as GameObject;
            if (go == null) yield break;
            if (c != null) yield return go;
            foreach (Component other in go.m_components.ToArray())
                if (other != c) yield return other;
        }

        static bool fits(MethodInfo m, Type[] types)
        {
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length != types.Length) return false;
            for (int i = 0; i < ps.Length; i++)
                if (!ps[i].ParameterType.IsAssignableFrom(types[i])) return false;
            return true;
        }

        static MethodInfo find(Type type, string name, Func<MethodInfo, bool> ok)
        {
            for (Type t = type; t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Flags | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && ok(m)) return m;
            return null;
        }

        object staticArgument(Type parameterType)
        {
            switch (m_Mode)
            {
                case PersistentListenerMode.Int: return m_Arguments.m_IntArgument;
                case PersistentListenerMode.Float: return m_Arguments.m_FloatArgument;
                case PersistentListenerMode.String: return m_Arguments.m_StringArgument;
                case PersistentListenerMode.Bool: return m_Arguments.m_BoolArgument;
            }
            Object o = m_Arguments.m_ObjectArgument;
            if (Object.isNull(o) || parameterType.IsInstanceOfType(o)) return Object.isNull(o) ? null : o;
            GameObject go = o as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(parameterType)) return go.GetComponent(parameterType);
            Component c = o as Component;
            if (c != null && parameterType == typeof(GameObject)) return c.gameObject;
            return null;
        }

        static readonly Dictionary<PersistentListenerMode, Type> s_modeTypes = new Dictionary<PersistentListenerMode, Type>
        {
            { PersistentListenerMode.Int, typeof(int) }, { PersistentListenerMode.Float, typeof(float) },
            { PersistentListenerMode.String, typeof(string) }, { PersistentListenerMode.Bool, typeof(bool) },
        };

        bool staticFits(MethodInfo m)
        {
            ParameterInfo[] ps = m.GetParameters();
            if (m_Mode == PersistentListenerMode.Void) return ps.Length == 0;
            if (ps.Length != 1) return false;
            Type want;
            if (s_modeTypes.TryGetValue(m_Mode, out want)) return ps[0].ParameterType == want;
            return typeof(Object).IsAssignableFrom(ps[0].ParameterType) && (Object.isNull(m_Arguments.m_ObjectArgument) || staticArgument(ps[0].ParameterType) != null);
        }

        internal void invoke(Type[] eventTypes, object[] eventArgs)
        {
            if (Object.isNull(m_Target) || string.IsNullOrEmpty(m_MethodName)) return;
            foreach (object target in candidates())
            {
                if (target is Object && Object.isNull((Object)target)) continue;
                MethodInfo m;
                object[] args;
                if (m_Mode == PersistentListenerMode.EventDefined)
                {
                    m = find(target.GetType(), m_MethodName, x => fits(x, eventTypes));
                    args = eventArgs;
                    if (m == null && eventTypes.Length > 0)
                    {
                        m = find(target.GetType(), m_MethodName, x => x.GetParameters().Length == 0);
                        args = new object[0];
                    }
                }
                else
                {
                    m = find(target.GetType(), m_MethodName, staticFits);
                    args = m == null || m_Mode == PersistentListenerMode.Void ? new object[0] : new[] { staticArgument(m.GetParameters()[0].ParameterType) };
                }
                if (m == null) continue;
                try { m.Invoke(target, args); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                return;
            }
            Debug.LogError("UnityEvent: no method " + m_MethodName + " on " + m_Target.name + " for this event");
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] readonly List<Delegate> m_Calls = new List<Delegate>();

        public int GetPersistentEventCount() { return m_PersistentCalls.Count; }
        public Object GetPersistentTarget(int index) { return m_PersistentCalls[index].m_Target; }
        public string GetPersistentMethodName(int index) { return m_PersistentCalls[index].m_MethodName; }

        internal PersistentCall addPersistentCall(Object target, string methodName)
        {
            PersistentCall pc = new PersistentCall { m_Target = target, m_MethodName = methodName };
            m_PersistentCalls.Add(pc);
            return pc;
        }

        protected void addCall(Delegate call) { if (call != null) m_Calls.Add(call); }
        /// <summary>
        /// List.Remove drops only the first equal delegate, so a listener added twice still runs
        /// once after one RemoveListener call; Unity's RemoveListener drops every runtime call with
        /// the same target and method.
        /// </summary>
        protected void removeCall(Delegate call) { m_Calls.Remove(call); }

        public void RemoveAllListeners() { m_Calls.Clear(); }

        // Persistent calls first, then the listeners added at run time, each list as it stood when Invoke began.
        protected IEnumerable<T> calls<T>(Type[] types, object[] args) where T : class
        {
            Delegate[] runtime = m_Calls.ToArray();
            foreach (PersistentCall pc in m_PersistentCalls.ToArray()) pc.invoke(types, args);
            return runtime.OfType<T>();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { addCall(call); }
        public void RemoveListener(UnityAction call) { removeCall(call); }

        public void Invoke()
        {
            foreach (UnityAction a in calls<UnityAction>(Type.EmptyTypes, new object[0]).ToArray()) a();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { addCall(call); }
        public void RemoveListener(UnityAction<T0> call) { removeCall(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in calls<UnityAction<T0>>(new[] { typeof(T0) }, new object[] { arg0 }).ToArray()) a(arg0);
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { addCall(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { removeCall(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> a in calls<UnityAction<T0, T1>>(new[] { typeof(T0), typeof(T1) }, new object[] { arg0, arg1 }).ToArray()) a(arg0, arg1);
        }
    }
}
