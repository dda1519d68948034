// Stand-in for the engine's serialization rules (which fields are kept), shared by Instantiate, new scripts and JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Fields marked [SerializeReference] get no case of their own in these rules, so an interface
    /// or abstract field type is dropped by IsSerializable; Unity keeps such a field and stores the
    /// object it refers to.
    /// </summary>
    internal static class SerializedFields
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Cache = new Dictionary<Type, FieldInfo[]>();
        const int MaxDepth = 10;

        // Public fields and [SerializeField] private ones of a serializable type, base class first; never static, const, readonly or [NonSerialized].
        internal static FieldInfo[] Of(Type type)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(type, out var cached)) return cached;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) chain.Insert(0, t);
                var list = new List<FieldInfo>();
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                        if (!IsSerializable(f.FieldType, true)) continue;
                        list.Add(f);
                    }
                return s_Cache[type] = list.ToArray();
            }
        }

        internal static bool IsSerializable(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && IsSerializable(t.GetGenericArguments()[0], false);
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t == typeof(decimal)) return false;
            if (t.IsGenericType && t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            if (t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("UnityEngine")) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsPlainClass(Type t)
        {
            return !t.IsValueType && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        }

        // What the engine's serializer gives a new script: no null string, list, array or serializable class in a serialized field.
        internal static void FillDefaults(object target, int depth = 0)
        {
            if (depth > MaxDepth) return;
            foreach (var f in Of(target.GetType()))
            {
                if (f.GetValue(target) != null || f.FieldType.IsValueType) continue;
                var t = f.FieldType;
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
                else if (IsPlainClass(t) && depth < MaxDepth)
                {
                    object v = Create(t);
                    if (v == null) continue;
                    FillDefaults(v, depth + 1);
                    f.SetValue(target, v);
                }
            }
        }

        static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch { return null; }
        }

        // Copies src's state onto dst as Instantiate does: a script's serialized fields, and every field of the engine's and plugins' own
        // classes (stand-ins keep their state in plain fields); deep for classes, lists and arrays; Object references go through remap.
        internal static void CopyObject(object src, object dst, Func<Object, Object> remap)
        {
            var levels = new List<Type>();
            for (var t = src.GetType(); t != null && !IsCore(t); t = t.BaseType) levels.Insert(0, t);
            foreach (var t in levels)
            {
                if (!IsStandIn(t))
                {
                    foreach (var f in Of(t)) if (f.DeclaringType == t) f.SetValue(dst, Clone(f.GetValue(src), f.FieldType, remap, 0));
                    continue;
                }
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly) continue;
                    object v = f.GetValue(src);
                    f.SetValue(dst, v is Delegate ? null : Clone(v, f.FieldType, remap, 0));
                }
            }
        }

        static bool IsCore(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject);
        }

        static bool IsStandIn(Type t)
        {
            var a = t.Assembly;
            return a == typeof(Object).Assembly || a.GetName().Name == "Plugins";
        }

        static object Clone(object value, Type declared, Func<Object, Object> remap, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return remap(o);
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return value;
            if (t.IsValueType)
            {
                if (!t.IsDefined(typeof(SerializableAttribute), false)) return value;
                object boxed = value;
                foreach (var f in Of(t)) f.SetValue(boxed, Clone(f.GetValue(value), f.FieldType, remap, depth + 1));
                return boxed;
            }
            if (depth > MaxDepth) return null;
            if (t.IsArray)
            {
                var src = (Array)value;
                var arr = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) arr.SetValue(Clone(src.GetValue(i), t.GetElementType(), remap, depth + 1), i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                var et = t.GetGenericArguments()[0];
                foreach (var e in (IList)value) list.Add(Clone(e, et, remap, depth + 1));
                return list;
            }
            var copy = Create(t);
            if (copy == null) return null;
            foreach (var f in Of(t)) f.SetValue(copy, Clone(f.GetValue(value), f.FieldType, remap, depth + 1));
            return copy;
        }
    }
}
