// Plain stand-in for the Unity engine, written for this plug-in's calls: Instantiate, which clones
// a game object with its children and the serialized fields of its components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        /// <summary>Unity stops serializing nested plain classes at this depth.</summary>
        private const int MaxDepth = 10;

        internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            var src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(src, map);
            foreach (var pair in map)
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
            root.name = src.name + "(Clone)";
            if (parent != null) root.transform.SetParent(parent, false);
            else
            {
                root.transform.localPosition = position ?? src.transform.localPosition;
                root.transform.localRotation = rotation ?? src.transform.localRotation;
            }
            if (root.activeInHierarchy) Engine.AwakeTree(root);
            return map[original];
        }

        /// <summary>Creates the objects and components, without waking any of them.</summary>
        private static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer };
            if (!src.activeSelf) go.SetActive(false);
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
                if (!(c is Transform)) map[c] = go.Attach(c.GetType());
            foreach (var child in src.transform.children)
            {
                var copy = CopyTree(child.gameObject, map);
                copy.transform.SetParent(go.transform, false);
            }
            return go;
        }

        /// <summary>Public or [SerializeField] fields; never static, readonly or [NonSerialized].</summary>
        private static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        private static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (var t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour)
                 && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f) && TryCopy(f.GetValue(src), f.FieldType, map, depth, out var v))
                        f.SetValue(dst, v);
        }

        /// <summary>
        /// Objects inside the clone are mapped to their clones, other objects stay shared; arrays,
        /// lists, structs and [Serializable] classes are copied deeply. Anything else is not
        /// serialized, and the clone keeps its default.
        /// </summary>
        private static bool TryCopy(object v, Type type, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = v;
            if (depth > MaxDepth) return false;
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (v is Object o && map.TryGetValue(o, out var mapped)) copy = mapped;
                return true;
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
            // A null array, list or [Serializable] class field stays null in the clone here,
            // whereas Unity's serializer fills such a field with an empty array or list or a new
            // instance.
            if (v == null) return type.IsArray || Listed(type) || Plain(type);
            if (type.IsArray)
            {
                var et = type.GetElementType();
                var src = (Array)v;
                var arr = Array.CreateInstance(et, src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    if (!TryCopy(src.GetValue(i), et, map, depth + 1, out var e)) return false;
                    arr.SetValue(e, i);
                }
                copy = arr;
                return true;
            }
            if (Listed(type))
            {
                var et = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (var x in (IList)v)
                {
                    if (!TryCopy(x, et, map, depth + 1, out var e)) return false;
                    list.Add(e);
                }
                copy = list;
                return true;
            }
            // Any struct is copied here, even one without [Serializable], and the boxed copy also
            // carries its non-serialized fields over; Unity serializes only its own built-in
            // structs and custom ones marked [Serializable].
            if (type.IsValueType || Plain(type))
            {
                // A boxed struct is already a copy; a plain class gets a new instance.
                copy = type.IsValueType ? v : Activator.CreateInstance(type, true);
                CopyFields(v, copy, type, map, depth + 1);
                return true;
            }
            return false;
        }

        private static bool Listed(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        private static bool Plain(Type t) =>
            t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly
            && !typeof(Delegate).IsAssignableFrom(t);
    }
}
