/*
 * Gives the mod late-bound access to game types, fields, properties and methods, so it builds
 * without referencing the game or Harmony assemblies. Types are found by scanning loaded
 * assemblies, fields by walking the base-type chain, and values are passed through Conv before
 * being written. Most misses go to Plugin.Warn and become null, false or 0 instead of exceptions.
 * Harmony is reached the same way: the first PatchOne call builds one shared Harmony instance, its
 * Patch method and the HarmonyMethod constructor, and later patches reuse them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Karateci
{
    /// <summary>
    /// Refleksiyon yardımcıları. Alan/metod/sınıf üzerinden erişim =
    /// oyun güncellemeleri değişse bile derlenir; yalnız çalışma anında gerekeni seçer.
    /// (Valheim sürümü tipleri assembly_valheim içinde.)
    /// </summary>
    internal static class ValheimReflection
    {
        /// <summary>
        /// FlattenHierarchy only surfaces public and protected statics of base types, which is why
        /// FI still walks BaseType to find private inherited fields.
        /// </summary>
        private const BindingFlags ALL =
            BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic
            | BindingFlags.FlattenHierarchy;

        // oyun assembly'si — YALNIZ çalışma anında yüklenir (derleme bağımlılığı yok)
        private static Assembly _val;
        /// <summary>
        /// Only a found assembly is cached; while it is not loaded the result stays null, and each
        /// access scans the AppDomain again.
        /// </summary>
        public static Assembly Valheim => _val ?? (_val = AppDomain.CurrentDomain.GetAssemblies()
            .FirstOrDefault(a => a.GetName().Name == "assembly_valheim"));

        public static Type GetGameType(string name)
        {
            var t = Valheim?.GetType(name);
            if (t == null) Plugin.Warn("Tip bulunamadı: " + name);
            return t;
        }

        public static Type AnyType(string fullName)
        {
            // Assemblies are tried in AppDomain order and the first match wins, so a name defined
            // in two assemblies resolves to the one listed first.
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = a.GetType(fullName);
                if (t != null) return t;
            }
            return null;
        }

        private static FieldInfo FI(Type t, string f)
        {
            // The walk up the chain is manual because GetField does not return private fields
            // declared on a base class.
            for (var x = t; x != null; x = x.BaseType)
            {
                var fi = x.GetField(f, ALL);
                if (fi != null) return fi;
            }
            return null;
        }

        // ---------------- alan / özellik ----------------
        public static object GetFieldOrPropertyValue(object o, string f)
        {
            if (o == null) return null;
            // Passing a Type means static access: members are looked up on that type and read with
            // a null target.
            var t = o as Type ?? o.GetType();
            var fi = FI(t, f);
            if (fi != null) return fi.GetValue(o is Type ? null : o);
            // Fields win over a property of the same name; properties are looked up only on t,
            // without the base-type walk used for fields.
            var pp = t.GetProperty(f, ALL);
            if (pp != null) return pp.GetValue(o is Type ? null : o, null);
            Plugin.Warn("Alan yok: " + t.Name + "." + f);
            return null;
        }

        /// <summary>
        /// Only fields count; a property with this name still gives false.
        /// </summary>
        public static bool Has(object o, string f) =>
            o != null && FI(o as Type ?? o.GetType(), f) != null;

        public static Type FType(object o, string f)
        {
            var fi = FI(o as Type ?? o.GetType(), f);
            return fi != null ? fi.FieldType : null;
        }

        public static void SetFieldValue(object o, string f, object v)
        {
            if (o == null) return;
            var t = o as Type ?? o.GetType();
            var fi = FI(t, f);
            if (fi == null) { Plugin.Warn("Alan yok (yazma): " + t.Name + "." + f); return; }
            // Conv runs first so that, for example, a boxed int can be written to a float field;
            // any remaining failure is logged, not thrown.
            try { fi.SetValue(o is Type ? null : o, Conv(v, fi.FieldType)); }
            catch (Exception e) { Plugin.Warn("Yazılamadı " + t.Name + "." + f + ": " + e.Message); }
        }

        /// <summary>Sayısal/enum değeri alanın tipine çeker (Unmanaged değere SetValue kabul etmez).</summary>
        public static object Conv(object v, Type to)
        {
            if (v == null) return null;
            if (to.IsInstanceOfType(v)) return v;
            // Enums go through Int64, so an int 2 or a long 2 both become the enum value 2.
            if (to.IsEnum) return Enum.ToObject(to, Convert.ToInt64(v));
            if (to == typeof(float) || to == typeof(int) || to == typeof(bool)
                || to == typeof(double) || to == typeof(long))
                return Convert.ChangeType(v, to);
            // Other target types get v unchanged; a mismatch then shows up as the SetValue
            // exception caught in SetFieldValue.
            return v;
        }

        // ---------------- metod ----------------
        public static object Call(object o, string m, params object[] args)
        {
            var t = o as Type ?? o.GetType();
            // Overloads are matched by name and argument count only, not argument types; among
            // equal candidates the first one listed is used.
            var me = t.GetMethods(ALL).FirstOrDefault(x => x.Name == m && x.GetParameters().Length == args.Length);
            if (me == null) { Plugin.Warn("Metod yok: " + t.Name + "." + m); return null; }
            return me.Invoke(o is Type ? null : o, args);
        }

        // ---------------- liste (List<T> tipini bilmeden) ----------------
        public static IList NewList(Type listType) => (IList)Activator.CreateInstance(listType);

        public static float GetFloatField(object o, string f)
        {
            var v = GetFieldOrPropertyValue(o, f);
            // A missing member gives 0f after the warning logged by GetFieldOrPropertyValue.
            return v == null ? 0f : Convert.ToSingle(v);
        }

        // ---------------- yapı alanlarını topluca çarp ----------------
        /// <summary>damage / Damage / DamageModifiers gibi değer-yapılarının içindeki bütün public float alanları çarpar.</summary>
        public static void ScaleStruct(object owner, string structField, float mul)
        {
            // For a struct field this returns a boxed copy; the loop edits that box, and the
            // write-back at the end stores it into the owner.
            var s = GetFieldOrPropertyValue(owner, structField);
            if (s == null) return;
            foreach (var fi in s.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                // Only public instance float fields are scaled; other field types are skipped.
                // With mul 1.5 a field holding 10 becomes 15.
                if (fi.FieldType != typeof(float)) continue;
                fi.SetValue(s, (float)fi.GetValue(s) * mul);
            }
            SetFieldValue(owner, structField, s);
        }

        // ---------------- Valheim'in StringExtensionMethods.GetStableHashCode'u ----------------
        public static int StableHash(string str)
        {
            int h1 = 5381, h2 = h1;
            // h1 hashes the even-index characters and h2 the odd ones; both stop at the end of the
            // string or at an embedded '\0'.
            for (int i = 0; i < str.Length && str[i] != '\0'; i += 2)
            {
                h1 = ((h1 << 5) + h1) ^ str[i];
                // For "a": h1 becomes (5381*33) ^ 97 = 177604, then this break leaves h2 at 5381.
                if (i == str.Length - 1 || str[i + 1] == '\0') break;
                h2 = ((h2 << 5) + h2) ^ str[i + 1];
            }
            return h1 + h2 * 1566083941;
        }

        // ---------------- Harmony (Hooks'taki HarmonyMethod(MethodInfo) kurucusu) ----------------
        private static object _harmony;
        /// <summary>
        /// _harmony, _patch and _hmCtor are filled together on the first PatchOne call and shared
        /// by every later patch.
        /// </summary>
        private static MethodInfo _patch;
        private static ConstructorInfo _hmCtor;

        /// <summary>Öneksiz/son-eksiz tüm overload'ları yamalar. method adlarınız imzadan bağımsız.</summary>
        public static bool Patch(Type t, string method, string postfix, string prefix = null)
        {
            if (t == null) return false;
            // DeclaredOnly keeps inherited methods out, so only overloads declared on t itself are
            // patched.
            var all = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(m => m.Name == method).ToList();
            if (all.Count == 0) { Plugin.Warn("Yamalanacak metod yok: " + t.Name + "." + method); return false; }
            bool ok = false;
            // Every overload is attempted even after a failure; the result is true if at least one
            // succeeded.
            foreach (var m in all) ok |= PatchOne(m, postfix, prefix);
            return ok;
        }
        public static bool PatchOne(MethodBase target, string postfix, string prefix = null)
        {
            try
            {
                if (_harmony == null)
                {
                    var ht = AnyType("HarmonyLib.Harmony");
                    var hm = AnyType("HarmonyLib.HarmonyMethod");
                    _harmony = Activator.CreateInstance(ht, "example.modder.gianthoca");
                    // Of the Patch overloads taking a MethodBase first, the longest is chosen;
                    // index 1 is treated as the prefix slot, index 2 as the postfix slot, and the
                    // rest stay null.
                    _patch = ht.GetMethods().Where(m => m.Name == "Patch" && m.GetParameters().Length >= 3
                        && m.GetParameters()[0].ParameterType == typeof(MethodBase))
                        .OrderByDescending(m => m.GetParameters().Length).First();
                    _hmCtor = hm.GetConstructor(new[] { typeof(MethodInfo) });
                }
                var pp = _patch.GetParameters();
                var args = new object[pp.Length];
                args[0] = target;
                // Hook methods are found by name as public statics on Hooks and wrapped in
                // HarmonyMethod instances.
                if (prefix != null) args[1] = _hmCtor.Invoke(new object[] { typeof(Hooks).GetMethod(prefix, BindingFlags.Static | BindingFlags.Public) });
                if (postfix != null) args[2] = _hmCtor.Invoke(new object[] { typeof(Hooks).GetMethod(postfix, BindingFlags.Static | BindingFlags.Public) });
                _patch.Invoke(_harmony, args);
                return true;
            }
            catch (Exception e)
            {
                // Invoke wraps errors thrown inside Harmony, so the inner exception's message is
                // logged when there is one.
                Plugin.Warn("Yama başarısız " + target.DeclaringType.Name + "." + target.Name + ": "
                    + (e.InnerException ?? e).Message);
                return false;
            }
        }
    }
}
