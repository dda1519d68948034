// Stand-in for the engine's script messages: finds Awake/Update/... on a script type (any visibility) and calls them, logging exceptions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        internal sealed class Info
        {
            /// <summary>
            /// Only these eleven messages are looked up and called by the stub; Unity also sends
            /// others, such as physics, rendering and OnGUI messages, which never reach scripts
            /// here.
            /// </summary>
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy,
                OnApplicationQuit, OnApplicationPause, OnApplicationFocus;
        }

        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, Info> s_Info = new Dictionary<Type, Info>();
        static readonly Type[] NoArgs = new Type[0], BoolArg = { typeof(bool) };

        internal static Info For(Type t)
        {
            lock (s_Info)
            {
                if (s_Info.TryGetValue(t, out var info)) return info;
                info = new Info
                {
                    Awake = Find(t, "Awake", NoArgs), OnEnable = Find(t, "OnEnable", NoArgs), Start = Find(t, "Start", NoArgs),
                    Update = Find(t, "Update", NoArgs), LateUpdate = Find(t, "LateUpdate", NoArgs), FixedUpdate = Find(t, "FixedUpdate", NoArgs),
                    OnDisable = Find(t, "OnDisable", NoArgs), OnDestroy = Find(t, "OnDestroy", NoArgs),
                    OnApplicationQuit = Find(t, "OnApplicationQuit", NoArgs),
                    OnApplicationPause = Find(t, "OnApplicationPause", BoolArg), OnApplicationFocus = Find(t, "OnApplicationFocus", BoolArg),
                };
                return s_Info[t] = info;
            }
        }

        static MethodInfo Find(Type t, string name, Type[] args)
        {
            for (var c = t; c != null && c != typeof(MonoBehaviour); c = c.BaseType)
            {
                var m = c.GetMethod(name, Flags, null, args, null);
                if (m != null && !m.IsAbstract && !m.ContainsGenericParameters) return m;
            }
            return null;
        }

        // A method by name for SendMessage, Invoke and StartCoroutine(string): with one parameter when a value is given, else none (or one).
        internal static MethodInfo FindByName(Type t, string name, bool withArg)
        {
            MethodInfo fallback = null;
            for (var c = t; c != null && c != typeof(object); c = c.BaseType)
                foreach (var m in c.GetMethods(Flags))
                {
                    if (m.Name != name || m.ContainsGenericParameters) continue;
                    int n = m.GetParameters().Length;
                    if (n == (withArg ? 1 : 0)) return m;
                    if (n == 1 && fallback == null) fallback = m;
                }
            return fallback;
        }

        internal static object Call(Object target, MethodInfo m, object[] args)
        {
            if (m == null) return null;
            try
            {
                if (args == null && m.GetParameters().Length == 1) args = new object[] { null };
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
            catch (Exception e) { Debug.LogException(e, target); }
            return null;
        }

        internal static void Call(MonoBehaviour mb, MethodInfo m)
        {
            if (m == null) return;
            var r = Call(mb, m, null);
            if (r is IEnumerator routine) World.StartCoroutine(mb, routine, m.Name);
        }

        internal static void Call(MonoBehaviour mb, MethodInfo m, bool arg)
        {
            if (m != null) Call(mb, m, new object[] { arg });
        }
    }
}
