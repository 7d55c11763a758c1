/*
 * Attaches handlers to game methods that are looked up by name, and routes them either into
 * Builder or into the KarateAnim on an attacking character. Plugin.Awake calls Install only after
 * the config, model and icon have loaded, so every handler can rely on that data. The scene and
 * database handlers run through Safe, which logs any exception as a warning. The attack and
 * comfort handlers swallow exceptions silently, so a failure there never reaches the game method.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Karateci
{
    public static class Hooks
    {
        public static void Install()
        {
            ValheimReflection.Patch(ValheimReflection.GetGameType("ZNetScene"), "Awake", "ZNetScene_Awake");
            ValheimReflection.Patch(ValheimReflection.GetGameType("ObjectDB"), "Awake", "ObjectDB_Awake");
            // CopyOtherDB is routed to the same handler as ObjectDB.Awake, so Builder.OnObjectDB
            // runs in both cases.
            ValheimReflection.Patch(ValheimReflection.GetGameType("ObjectDB"), "CopyOtherDB", "ObjectDB_Awake");
            ValheimReflection.Patch(ValheimReflection.GetGameType("SpawnSystem"), "Awake", "SpawnSystem_Awake");
            ValheimReflection.Patch(ValheimReflection.GetGameType("RandEventSystem"), "Awake", "RandEvent_Awake");
            ValheimReflection.Patch(ValheimReflection.GetGameType("Attack"), "Start", "Attack_Start");
            ValheimReflection.Patch(ValheimReflection.GetGameType("Attack"), "OnAttackTrigger", "Attack_Trigger");

            // konfor dönüşü
            var restedType = ValheimReflection.GetGameType("SE_Rested");
            // If SE_Rested does not resolve, comfort is left alone. Otherwise every
            // CalculateComfortLevel declared on that type that returns int is patched separately
            // through PatchOne.
            if (restedType != null)
                foreach (var m in restedType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == "CalculateComfortLevel" && m.ReturnType == typeof(int)))
                    ValheimReflection.PatchOne(m, "Comfort");
        }

        // ---------- sahne / DB ----------
        public static void ZNetScene_Awake(object __instance) { Safe(() => Builder.OnZNetScene(__instance)); }
        public static void ObjectDB_Awake(object __instance) { Safe(() => Builder.OnObjectDB(__instance)); }
        public static void SpawnSystem_Awake(object __instance) { Safe(() => Builder.OnSpawnSystem(__instance)); }
        public static void RandEvent_Awake(object __instance) { Safe(() => Builder.OnRandEventSystem(__instance)); }

        // ---------- saldırı → animasyon ----------
        private static KarateAnim AnimOf(object attack)
        {
            // If m_character is missing or is not a Component, the result is null and the attack
            // gets no animation.
            var ch = ValheimReflection.GetFieldOrPropertyValue(attack, "m_character") as Component;
            if (ch == null) return null;
            // Passing false skips inactive children, and the first match found is the one driven.
            var arr = ch.GetComponentsInChildren(typeof(KarateAnim), false);
            return arr.Length > 0 ? (KarateAnim)arr[0] : null;
        }

        public static void Attack_Start(object __instance, bool __result)
        {
            // When the original Start returned false, the attack did not begin, so no clip is
            // started.
            if (!__result) return;
            try
            {
                var anim = AnimOf(__instance);
                if (anim == null) return;
                var weapon = ValheimReflection.GetFieldOrPropertyValue(__instance, "m_weapon");
                var shared = ValheimReflection.GetFieldOrPropertyValue(weapon, "m_shared");
                // The weapon's shared name goes to OnAttackStart, which picks the clip from
                // substrings of that name.
                var name = Convert.ToString(ValheimReflection.GetFieldOrPropertyValue(shared, "m_name"));
                anim.OnAttackStart(name);
            }
            catch { }
        }

        public static void Attack_Trigger(object __instance)
        {
            try { var anim = AnimOf(__instance); if (anim != null) anim.OnAttackTrigger(); }
            catch { }
        }

        // ---------- konfor ----------
        public static void Comfort(ref int __result)
        {
            try
            {
                // The float setting is truncated to int before it is added: 3 adds 3, and 2.7
                // would add 2.
                if (Builder.LocalPlayerWearsBoxer())
                    __result += (int)Plugin.Config["DonKonforBonusu"];
            }
            catch { }
        }

        private static void Safe(Action a)
        {
            // The warning holds the full exception text, including the stack trace, after the
            // "Hata: " prefix.
            try { a(); } catch (Exception ex) { Plugin.Warn("Hata: " + ex); }
        }
    }
}
