/*
 * Builds two game additions at runtime, reaching every game type through reflection: a giant
 * creature assembled from the Troll prefab's components with its own skinned model, and a
 * leg-armor item cloned from existing leg armor with darkened textures and an equip status effect.
 * OnZNetScene and OnObjectDB build the prefabs once, register them in the scene prefab list, the
 * hashed lookups and the item database, and recompute the item's armor from the strongest helmet,
 * chest and leg items found. OnSpawnSystem and OnRandEventSystem then add a spawner and a raid
 * event cloned from Troll-based templates, both pointing at the built creature. Static fields hold
 * everything built, so later calls reuse it instead of rebuilding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Karateci
{
    /// <summary>
    /// CynoFen (giant Troll) ve Donmuratti Don (boxer) prefablarını kurar.
    /// Troll'ün bileşenleri kopyalanır -> AI/fizik/efektler Troll ile aynı çalışır.
    /// Tüm oyun tipi referansları yansımayla çözülür; derlemede Assembly-CSharp gerekmez.
    /// </summary>
    internal static class Builder
    {
        /// <summary>
        /// MobPrefab and BoxerPrefab become GameObject names, and those names are hashed into the
        /// scene and item lookups. MobName and BoxerName are display names. LocalPlayerWearsBoxer
        /// compares the equipped leg item against BoxerName.
        /// </summary>
        public const string MobPrefab = "CynoFen";
        public const string MobName = "CynoFen";
        public const string BoxerPrefab = "DonMurattiDon";
        public const string BoxerName = "Donmuratti Don";

        /// <summary>
        /// FindAny tries these names in order, and the first one present is cloned as the boxer's
        /// base. The new item therefore inherits that template's ItemDrop, mesh and leg slot.
        /// </summary>
        static readonly string[] LegTemplates =
            { "ArmorRagsLegs", "ArmorLeatherLegs", "ArmorTrollLeatherLegs" };

        /// <summary>
        /// Read only when BuildBoxer runs, into both the status-effect icon and the item icon
        /// array. A value assigned later does not reach an item that is already built.
        /// </summary>
        public static Sprite Icon;

        /// <summary>
        /// Every tunable value goes through this lookup on Plugin.Config, including the height
        /// ratio, health multiplier, drop chance, spawn counts and armor bonus.
        /// </summary>
        static float C(string k) { return Plugin.Config[k]; }

        // ============================================================ ortak araçlar
        static GameObject holder;
        /// <summary>
        /// These stay null until built. OurPrefabs and the registration loops skip the null ones.
        /// </summary>
        public static GameObject creature;
        public static GameObject boxer;
        public static GameObject itemPunch, itemKick, itemSlam;
        /// <summary>
        /// Created in BuildBoxer and set as the boxer's equip effect. OnObjectDB adds it to the
        /// item database's status-effect list once.
        /// </summary>
        static ScriptableObject seBoxer;
        /// <summary>
        /// Raid event built on the first successful OnRandEventSystem call. Later calls reuse it
        /// without cloning again.
        /// </summary>
        static object raidEvent;
        /// <summary>
        /// Component on a persistent object that holds the single cloned spawner. It is reused for
        /// every SpawnSystem that appears.
        /// </summary>
        static Component spawnList;
        /// <summary>
        /// Non-null only while BuildCreature runs. CopyComp uses it to drop references that point
        /// into the Troll's own hierarchy.
        /// </summary>
        static Transform srcRootForCopy;

        /// <summary>
        /// Keyed by the source material or texture, so each source is darkened once and shared by
        /// every renderer that used it.
        /// </summary>
        static readonly Dictionary<Material, Material> darkCache = new Dictionary<Material, Material>();
        static readonly Dictionary<Texture, Texture2D> darkTexCache = new Dictionary<Texture, Texture2D>();

        /// <summary>
        /// Creates the holder lazily. DontDestroyOnLoad keeps it and its child prefabs alive across
        /// scene loads, and deactivating it keeps everything parented under it inactive.
        /// </summary>
        static void EnsureHolder()
        {
            if (holder) return;
            holder = new GameObject("KarateciPrefabs");
            GameObject.DontDestroyOnLoad(holder);
            holder.SetActive(false);
        }

        /// <summary>
        /// Returns the first GameObject whose name matches exactly. Non-GameObject entries are
        /// ignored, and a null list gives null.
        /// </summary>
        static GameObject Find(IList list, string name)
        {
            if (list == null) return null;
            foreach (var o in list)
            {
                var go = o as GameObject;
                if (go && go.name == name) return go;
            }
            return null;
        }

        /// <summary>
        /// The order of names is the priority order. Null is returned only when none of the names
        /// is found.
        /// </summary>
        static GameObject FindAny(IList list, string[] names)
        {
            foreach (var n in names)
            {
                var g = Find(list, n);
                if (g) return g;
            }
            return null;
        }

        /// <summary>
        /// Yields the built prefabs in a fixed order and skips any that were not built.
        /// </summary>
        static IEnumerable<GameObject> OurPrefabs()
        {
            var all = new GameObject[] { creature, boxer, itemPunch, itemKick, itemSlam };
            foreach (var g in all)
                if (g) yield return g;
        }

        // ============================================================ PREFAB KAYDI

        public static void OnZNetScene(object zns)
        {
            // The boxer is built before the creature because BuildCreature adds the boxer as a
            // drop only when it already exists. Troll is required, while Draugr and Player may be
            // missing and are passed on as null.
            var list = ValheimReflection.GetFieldOrPropertyValue(zns, "m_prefabs") as IList;
            if (!boxer)
            {
                var rags = FindAny(list, LegTemplates);
                if (rags) BuildBoxer(rags);
            }
            if (!creature)
            {
                var troll = Find(list, "Troll");
                if (troll) BuildCreature(troll, Find(list, "Draugr"), Find(list, "Player"));
                else Plugin.Warn("Troll prefab bulunamadı");
            }
            // Each prefab is added to the list only if absent, so repeated calls do not duplicate
            // it. The dictionary is keyed by StableHash of the object name, and assigning through
            // the indexer overwrites an entry with the same hash instead of throwing as Add would.
            var named = ValheimReflection.GetFieldOrPropertyValue(zns, "m_namedPrefabs") as IDictionary;
            foreach (var go in OurPrefabs())
            {
                if (!list.Contains(go)) list.Add(go);
                if (named != null) named[ValheimReflection.StableHash(go.name)] = go;
            }
            // The scene's prefab list also holds the armor items, so the boxer's armor can be
            // computed even before the item database exists.
            UpdateBoxerArmor(list);
            // Reads the instance member off the ObjectDB type. If a database already exists it is
            // registered now, so the boxer lands in both places whichever hook fires first.
            var odb = ValheimReflection.GetFieldOrPropertyValue(ValheimReflection.GetGameType("ObjectDB"), "instance");
            if (odb != null) OnObjectDB(odb);
            Plugin.Log("ZNetScene kaydı tamam.");
        }

        public static void OnObjectDB(object odb)
        {
            // A missing or empty item list means the database is not filled yet, so nothing is
            // done and a later call has to register.
            var items = ValheimReflection.GetFieldOrPropertyValue(odb, "m_items") as IList;
            if (items == null || items.Count == 0) return;
            if (!boxer)
            {
                var rags = FindAny(items, LegTemplates);
                if (rags) BuildBoxer(rags);
            }
            var byHash = ValheimReflection.GetFieldOrPropertyValue(odb, "m_itemByHash") as IDictionary;
            foreach (var go in OurPrefabs())
            {
                // Only prefabs carrying an ItemDrop enter the item database. This takes the boxer
                // and the three attack items, and skips the creature, which is built without an
                // ItemDrop.
                if (go.GetComponent(ValheimReflection.GetGameType("ItemDrop")) == null) continue;
                if (!items.Contains(go)) items.Add(go);
                if (byHash != null) byHash[ValheimReflection.StableHash(go.name)] = go;
            }
            var effs = ValheimReflection.GetFieldOrPropertyValue(odb, "m_StatusEffects") as IList;
            // Added only once, and only when the status effect was created.
            if (effs != null && seBoxer && !effs.Contains(seBoxer)) effs.Add(seBoxer);
            UpdateBoxerArmor(items);
        }

        // ============================================================ DONMURATTI DON

        static void BuildBoxer(GameObject rags)
        {
            EnsureHolder();
            // Instantiate appends "(Clone)" to the name, so the name is reset. The lookups above
            // hash that name.
            boxer = (GameObject)UnityEngine.Object.Instantiate(rags, holder.transform);
            boxer.name = BoxerPrefab;
            var shared = Shared(boxer);

            // A runtime ScriptableObject is not kept by any asset, so DontUnloadUnusedAsset stops
            // an unused-asset sweep from freeing it. It gives a 1.25x stamina regeneration
            // multiplier and a -0.2 run stamina drain modifier.
            seBoxer = UnityEngine.ScriptableObject.CreateInstance(ValheimReflection.GetGameType("SE_Stats"));
            seBoxer.name = "SE_DonMuratti";
            seBoxer.hideFlags = HideFlags.DontUnloadUnusedAsset;
            ValheimReflection.SetFieldValue(seBoxer, "m_name", "Donmuratti Rahatlığı");
            ValheimReflection.SetFieldValue(seBoxer, "m_tooltip", "Efsanevi siyah don. Rahatlık ve hız verir.");
            ValheimReflection.SetFieldValue(seBoxer, "m_icon", Icon);
            ValheimReflection.SetFieldValue(seBoxer, "m_staminaRegenMultiplier", 1.25f);
            ValheimReflection.SetFieldValue(seBoxer, "m_runStaminaDrainModifier", -0.2f);

            // armorPerLevel 0 with maxQuality 1 leaves m_armor as the only armor value, and
            // UpdateBoxerArmor sets it. Clearing the set name, size and set effect detaches the
            // item from the template's armor set.
            ValheimReflection.SetFieldValue(shared, "m_name", BoxerName);
            ValheimReflection.SetFieldValue(shared, "m_description", "CynoFen'nın efsanevi siyah boxer'ı. Oyundaki en güçlü zırhtan daha sağlam, giyene rahatlık (+konfor) ve hız verir.");
            ValheimReflection.SetFieldValue(shared, "m_icons", new[] { Icon });
            ValheimReflection.SetFieldValue(shared, "m_armorPerLevel", 0f);
            ValheimReflection.SetFieldValue(shared, "m_maxQuality", 1);
            ValheimReflection.SetFieldValue(shared, "m_movementModifier", C("DonHizBonusu"));
            ValheimReflection.SetFieldValue(shared, "m_weight", 0.3f);
            ValheimReflection.SetFieldValue(shared, "m_useDurability", false);
            ValheimReflection.SetFieldValue(shared, "m_maxDurability", 10000f);
            ValheimReflection.SetFieldValue(shared, "m_teleportable", true);
            ValheimReflection.SetFieldValue(shared, "m_setName", string.Empty);
            ValheimReflection.SetFieldValue(shared, "m_setSize", 0);
            ValheimReflection.SetFieldValue(shared, "m_setStatusEffect", null);
            ValheimReflection.SetFieldValue(shared, "m_equipStatusEffect", seBoxer);

            // The armor material and every renderer material of the clone are replaced by darkened
            // copies. sharedMaterials returns a new array, so the edited array must be assigned
            // back to take effect.
            var mat = ValheimReflection.GetFieldOrPropertyValue(shared, "m_armorMaterial") as Material;
            if (mat) ValheimReflection.SetFieldValue(shared, "m_armorMaterial", Darken(mat));
            foreach (var r in boxer.GetComponentsInChildren(typeof(Renderer), true))
            {
                var mats = ((Renderer)r).sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                    if (mats[i]) mats[i] = Darken(mats[i]);
                ((Renderer)r).sharedMaterials = mats;
            }
            Plugin.Log("Donmuratti Don oluşturuldu.");
        }

        /// <summary>Donmuratti Don = en güçlü zırhtan daha sağlam (ILvl etkisi dahil).</summary>
        static void UpdateBoxerArmor(IList all)
        {
            // Finds the highest fully upgraded armor per slot among Helmet, Chest and Legs items,
            // then sets the boxer to their sum plus the DonEkstraZirh bonus. The boxer is excluded
            // so its own value never feeds itself.
            if (!boxer || all == null) return;
            var best = new Dictionary<string, float>();
            foreach (var o in all)
            {
                var go = o as GameObject;
                if (!go || go == boxer) continue;
                var drop = go.GetComponent(ValheimReflection.GetGameType("ItemDrop"));
                if (drop == null) continue;
                var sh = ValheimReflection.GetFieldOrPropertyValue(ValheimReflection.GetFieldOrPropertyValue(drop, "m_itemData"), "m_shared");
                if (sh == null) continue;
                // The item type is compared by its enum name string, so only these three slot
                // names count.
                var type = Convert.ToString(ValheimReflection.GetFieldOrPropertyValue(sh, "m_itemType"));
                if (type != "Helmet" && type != "Chest" && type != "Legs") continue;
                // Gives the armor at top quality. For example, m_armor 20 with 2 per level and
                // maxQuality 4 gives 20 + 2*3 = 26. Math.Max keeps a maxQuality of 0 from
                // subtracting.
                float maxArmor = ValheimReflection.GetFloatField(sh, "m_armor") + ValheimReflection.GetFloatField(sh, "m_armorPerLevel") *
                            Math.Max(0, Convert.ToInt32(ValheimReflection.GetFieldOrPropertyValue(sh, "m_maxQuality")) - 1);
                float cur;
                // A missing slot reads as 0, so only items with positive armor create an entry.
                best.TryGetValue(type, out cur);
                if (maxArmor > cur) best[type] = maxArmor;
            }
            var sum = best.Values.Sum();
            // A zero sum means no armor items were seen, so the current value is kept.
            if (sum <= 0f) return;
            var target = sum + C("DonEkstraZirh");
            var s = Shared(boxer);
            // The 0.01 tolerance stops repeated calls from rewriting and logging the same value.
            if (Math.Abs(ValheimReflection.GetFloatField(s, "m_armor") - target) > 0.01f)
            {
                ValheimReflection.SetFieldValue(s, "m_armor", target);
                Plugin.Log("Donmuratti Don zırhı: " + target + " (en güçlü tam set: " + sum + ")");
            }
        }

        /// <summary>
        /// Copies the material and darkens only color-like textures. Property names containing
        /// bump, normal, metal, emis, rough or spec are skipped, matched case-insensitively, so
        /// those maps are left as they were.
        /// </summary>
        static Material Darken(Material m)
        {
            Material dm;
            if (darkCache.TryGetValue(m, out dm)) return dm;
            dm = new Material(m);
            dm.name = m.name + "_donmuratti";
            dm.hideFlags = HideFlags.DontUnloadUnusedAsset;
            foreach (var p in dm.GetTexturePropertyNames())
            {
                var n = p.ToLowerInvariant();
                if (n.Contains("bump") || n.Contains("normal") || n.Contains("metal") ||
                    n.Contains("emis") || n.Contains("rough") || n.Contains("spec")) continue;
                var tex = dm.GetTexture(p);
                if (tex == null) continue;
                // A texture that fails to darken is logged and keeps the original texture from the
                // copied material.
                try { dm.SetTexture(p, DarkTex(tex)); }
                catch (Exception e) { Plugin.Warn("Doku karartılamadı " + p + ": " + e.Message); }
            }
            darkCache[m] = dm;
            return dm;
        }

        /// <summary>
        /// Draws the source into a temporary render texture and reads it back, so the source does
        /// not need to be CPU-readable. The previous active render texture is restored before the
        /// temporary one is released.
        /// </summary>
        static Texture2D DarkTex(Texture src)
        {
            Texture2D t;
            if (darkTexCache.TryGetValue(src, out t)) return t;
            int w = src.width, h = src.height;
            var rt = RenderTexture.GetTemporary(w, h, 0);
            Graphics.Blit(src, rt);
            var prev = RenderTexture.active;
            RenderTexture.active = rt;
            t = new Texture2D(w, h, TextureFormat.RGBA32, true);
            t.ReadPixels(new Rect(0, 0, w, h), 0, 0);
            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);
            var c = t.GetPixels32();
            for (int i = 0; i < c.Length; i++)
            {
                var p = c[i];
                // Each color channel is scaled down with a small floor, and alpha is kept. For
                // example, r = 200 becomes 6 + 16 = 22, and a full 255 blue becomes 7 + 22.95,
                // truncated to 29, so no channel can overflow a byte.
                c[i] = new Color32((byte)(6 + p.r * 0.08f), (byte)(6 + p.g * 0.08f), (byte)(7 + p.b * 0.09f), p.a);
            }
            t.SetPixels32(c);
            // Apply uploads the edited pixels to the GPU. The texture was created with mipmaps, so
            // the mip levels are rebuilt as well.
            t.Apply();
            t.hideFlags = HideFlags.DontUnloadUnusedAsset;
            darkTexCache[src] = t;
            return t;
        }

        // ============================================================ CYNOFEN (TROLL KLONU)

        static object Shared(GameObject go)
        {
            // Reads ItemDrop.m_itemData.m_shared. The boxer, the Troll's attack templates and the
            // cloned attacks are all edited through this path.
            return ValheimReflection.GetFieldOrPropertyValue(ValheimReflection.GetFieldOrPropertyValue(go.GetComponent(ValheimReflection.GetGameType("ItemDrop")), "m_itemData"), "m_shared");
        }

        /// <summary>
        /// Walks up the parent chain from a Component or GameObject. Other objects such as
        /// materials and meshes have no transform and return false, so references to them are kept.
        /// A null root also always gives false.
        /// </summary>
        static bool InHierarchy(object v, Transform root)
        {
            Transform t = null;
            var c = v as Component;
            if (c != null) t = c.transform;
            var go = v as GameObject;
            if (go != null) t = go.transform;
            while (t != null) { if (t == root) return true; t = t.parent; }
            return false;
        }

        /// <summary>
        /// Accepts public fields, and private fields marked with an attribute named SerializeField
        /// matched by type name. Readonly, const and NonSerialized fields are rejected.
        /// </summary>
        static bool Serialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (f.IsPublic) return true;
            return f.GetCustomAttributes(false).Any(a => a.GetType().Name == "SerializeField");
        }

        /// <summary>
        /// Reuses a component of that type that is already present, so a copy never stacks a second
        /// one on the object.
        /// </summary>
        static Component GetOrAdd(GameObject go, Type t)
        {
            var c = go.GetComponent(t);
            return c != null ? c : go.AddComponent(t);
        }

        /// <summary>src'deki serialize alanları dst'teki aynı tipe kopyalar; kaynak hiyerarşisindeki nesnelere referanslar atılır.</summary>
        static Component CopyComp(Component src, GameObject dst)
        {
            // Copies field by field up the type chain and stops before MonoBehaviour, Behaviour
            // and Component, so Unity's base fields are never written. DeclaredOnly visits each
            // field once, at the level that declares it.
            if (src == null) return null;
            var t = src.GetType();
            var comp = GetOrAdd(dst, t);
            var srcRoot = srcRootForCopy;
            for (var bt = t; bt != null && bt != typeof(MonoBehaviour) && bt != typeof(Behaviour) && bt != typeof(Component); bt = bt.BaseType)
            {
                foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f)) continue;
                    object v;
                    try { v = f.GetValue(src); } catch { continue; }
                    // A single reference into the source hierarchy becomes null. In an array of
                    // Unity objects such references are removed and the array shrinks, so three
                    // entries with one pointing at a Troll child become two. Other values,
                    // including nested objects and lists, are assigned as the same reference.
                    if (v is UnityEngine.Object && InHierarchy(v, srcRoot)) v = null;
                    else if (v is Array && typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType.GetElementType()))
                    {
                        var arr = (Array)v;
                        var list = new List<object>();
                        foreach (var x in arr)
                            if (!(x is UnityEngine.Object) || !InHierarchy(x, srcRoot)) list.Add(x);
                        var na = Array.CreateInstance(f.FieldType.GetElementType(), list.Count);
                        for (int i = 0; i < list.Count; i++) na.SetValue(list[i], i);
                        v = na;
                    }
                    // Fields that fail to read or write are skipped silently, and the rest of the
                    // copy continues.
                    try { f.SetValue(comp, v); } catch { }
                }
            }
            return comp;
        }

        /// <summary>
        /// Copies properties by name. Names missing on the type or not both readable and writable
        /// are skipped, so a list can name alternatives such as drag and linearDamping.
        /// </summary>
        static void CopyProps(object src, object dst, params string[] names)
        {
            if (src == null || dst == null) return;
            foreach (var n in names)
            {
                var p = src.GetType().GetProperty(n);
                if (p == null || !p.CanRead || !p.CanWrite) continue;
                try { p.SetValue(dst, p.GetValue(src, null), null); } catch { }
            }
        }

        /// <summary>
        /// The value goes through ValheimReflection.Conv to the property's type, which lets callers
        /// pass plain numbers such as 1 and 0 for direction and cullingMode.
        /// </summary>
        static void SetProp(object o, string n, object v)
        {
            var p = o.GetType().GetProperty(n);
            if (p == null || !p.CanWrite) { Plugin.Warn("Özellik yok: " + o.GetType().Name + "." + n); return; }
            try { p.SetValue(o, ValheimReflection.Conv(v, p.PropertyType), null); }
            catch (Exception e) { Plugin.Warn("Özellik yazılamadı " + n + ": " + e.Message); }
        }

        /// <summary>Bir EffectList oluşturur; ragdoll/ceset efektleri çıkarılır.</summary>
        static object NewEffectList(object from)
        {
            // Builds a new EffectList from another one, leaving out entries whose prefab name
            // contains ragdoll or tomb or whose prefab has a Ragdoll component. Entries without a
            // prefab are kept. A null source gives an empty array typed to the field's element
            // type.
            var el = Activator.CreateInstance(ValheimReflection.GetGameType("EffectList"));
            var arr = from != null ? ValheimReflection.GetFieldOrPropertyValue(from, "m_effectPrefabs") as Array : null;
            var at = ValheimReflection.FType(el, "m_effectPrefabs");
            var keep = new List<object>();
            if (arr != null)
                foreach (var e in arr)
                {
                    var go = ValheimReflection.GetFieldOrPropertyValue(e, "m_prefab") as GameObject;
                    if (go)
                    {
                        var n = go.name.ToLowerInvariant();
                        if (n.Contains("ragdoll") || n.Contains("tomb") || go.GetComponent(ValheimReflection.GetGameType("Ragdoll")) != null) continue;
                    }
                    keep.Add(e);
                }
            var na = Array.CreateInstance(at.GetElementType(), keep.Count);
            for (int i = 0; i < keep.Count; i++) na.SetValue(keep[i], i);
            ValheimReflection.SetFieldValue(el, "m_effectPrefabs", na);
            return el;
        }

        /// <summary>Bileşendeki tüm EffectList alanlarını Player'ın (insan) aynı adlı efektleriyle değiştirir; yoksa boş liste koyar.</summary>
        static void HumanEffects(Component comp, GameObject player)
        {
            // Every field whose type is exactly EffectList, from the component's type down to
            // MonoBehaviour, is replaced by a filtered copy of the Player Humanoid's field with
            // the same name. When there is no player or no such field, the list is empty.
            var elt = ValheimReflection.GetGameType("EffectList");
            var hum = player ? player.GetComponent(ValheimReflection.GetGameType("Humanoid")) : null;
            for (var bt = comp.GetType(); bt != null && bt != typeof(MonoBehaviour); bt = bt.BaseType)
            {
                foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType != elt) continue;
                    f.SetValue(comp, NewEffectList(hum != null && ValheimReflection.Has(hum, f.Name) ? ValheimReflection.GetFieldOrPropertyValue(hum, f.Name) : null));
                }
            }
        }

        static void BuildCreature(GameObject troll, GameObject draugr, GameObject player)
        {
            EnsureHolder();
            // A fresh empty object rather than a Troll clone, so only the components copied below
            // come over.
            creature = new GameObject(MobPrefab);
            creature.transform.SetParent(holder.transform, false);
            creature.layer = troll.layer;

            // Must be set before the first CopyComp, so that no copied component keeps a reference
            // into the Troll's children.
            srcRootForCopy = troll.transform;

            // --- sabit bileşenler: kökte -----------------------------------
            CopyComp(troll.GetComponent(ValheimReflection.GetGameType("ZNetView")), creature);
            // Marked persistent, so the network view keeps the creature's state instead of
            // treating it as temporary.
            ValheimReflection.SetFieldValue(creature.GetComponent(ValheimReflection.GetGameType("ZNetView")), "m_persistent", true);
            CopyComp(troll.GetComponent(ValheimReflection.GetGameType("ZSyncTransform")), creature);

            var rbT = ValheimReflection.AnyType("UnityEngine.Rigidbody");
            var rb = GetOrAdd(creature, rbT);
            CopyProps(troll.GetComponent(rbT), rb, "mass", "drag", "angularDrag", "linearDamping",
                "angularDamping", "useGravity", "isKinematic", "constraints", "interpolation",
                "collisionDetectionMode", "maxDepenetrationVelocity");

            // --- devlerin ölçüsü --------------------------------------------
            var capT = ValheimReflection.AnyType("UnityEngine.CapsuleCollider");
            var capR = troll.GetComponent(capT);
            // The Troll's height is its capsule height times its root y scale. It falls back to
            // 4.2 m when there is no capsule or the result is below 1 m.
            float trollH = capR != null ? ValheimReflection.GetFloatField(capR, "height") * troll.transform.localScale.y : 4.2f;
            if (trollH < 1f) trollH = 4.2f;
            // CynoFen is at least 0.5 m taller than the troll. With a 4.2 m troll, a ratio of 1.5
            // gives 6.3 m, while a ratio of 1.0 still gives 4.7 m.
            float h = Math.Max(trollH * C("TrolleGoreBoyOrani"), trollH + 0.5f);
            Plugin.Log("Troll boyu " + trollH.ToString("0.0") + " m -> CynoFen boyu " + h.ToString("0.0") + " m");

            var cap = GetOrAdd(creature, capT);
            CopyProps(troll.GetComponent(capT), cap, "sharedMaterial");
            // direction 1 is the Y axis. With h = 6.3 this gives radius 1.26 and center height
            // 3.15, so the capsule stands on the origin.
            SetProp(cap, "direction", 1);
            SetProp(cap, "radius", h * 0.2f);
            SetProp(cap, "height", h);
            SetProp(cap, "center", new Vector3(0f, h * 0.5f, 0f));

            var eyeGo = new GameObject("EyePos");
            eyeGo.transform.SetParent(creature.transform, false);
            // The eye point sits at 90% of the height, 5.67 m for h = 6.3, and is later set as the
            // Humanoid's eye.
            eyeGo.transform.localPosition = new Vector3(0f, h * 0.9f, 0.1f);

            // --- görsel ------------------------------------------------------
            Material trollMat = null;
            // Uses the first skinned renderer that has a material, taking both its material and
            // its layer for the new visual. If none is found, the root layer is used and
            // BuildVisual receives no material.
            int trollLayer = troll.layer;
            foreach (var r in troll.GetComponentsInChildren(typeof(Renderer), true))
                if (r is SkinnedMeshRenderer && ((Renderer)r).sharedMaterial)
                { trollMat = ((Renderer)r).sharedMaterial; trollLayer = ((Renderer)r).gameObject.layer; break; }

            var vis = new GameObject("Visual");
            vis.layer = trollLayer;
            vis.transform.SetParent(creature.transform, false);

            // Troll'ün KENDİ Animator'ü (controller + parametreler aynı -> animasyon bozulmaz)
            var aniT = ValheimReflection.AnyType("UnityEngine.Animator");
            var trollAnim = troll.GetComponentsInChildren(aniT, true).FirstOrDefault();
            var animator = vis.AddComponent(aniT);
            if (trollAnim != null)
                CopyProps(trollAnim, animator, "runtimeAnimatorController", "updateMode", "speed");
            // Root motion is turned off so the animation does not move the body. Culling mode 0 is
            // AlwaysAnimate, so the animator keeps running even when the creature is off screen.
            SetProp(animator, "applyRootMotion", false);
            SetProp(animator, "cullingMode", 0);

            // Troll'ün animasyon olayları
            Component evt = null;
            // Only the first animation-event component found in the Troll hierarchy is used.
            foreach (var c in troll.GetComponentsInChildren(ValheimReflection.GetGameType("CharacterAnimEvent"), true)) { evt = c; break; }

            // ModelData iskeleti üzerine kemik modeli + KarateAnim animasyonları
            BuildVisual(vis, trollMat, trollLayer, h / ModelData.ModelHeight, out Transform head);

            if (evt != null)
            {
                // Copied onto the same object as the Animator. Foot IK, head rotation and the
                // female flag are turned off, the feet list is emptied, and the head is pointed at
                // the built head bone. Each field is set only if it exists.
                var evtCopy = CopyComp(evt, vis);
                foreach (var fn in new[] { "m_footIK", "m_headRotation", "m_femaleHack" })
                    if (ValheimReflection.Has(evtCopy, fn)) ValheimReflection.SetFieldValue(evtCopy, fn, false);
                if (ValheimReflection.Has(evtCopy, "m_feets"))
                    ValheimReflection.SetFieldValue(evtCopy, "m_feets", Array.CreateInstance(ValheimReflection.FType(evtCopy, "m_feets").GetElementType(), 0));
                if (ValheimReflection.Has(evtCopy, "m_head")) ValheimReflection.SetFieldValue(evtCopy, "m_head", head);
            }

            // --- Humanoid / MonsterAI ---
            var hum = CopyComp(troll.GetComponent(ValheimReflection.GetGameType("Humanoid")), creature);
            var ai = CopyComp(troll.GetComponent(ValheimReflection.GetGameType("MonsterAI")), creature);
            CopyComp(troll.GetComponent(ValheimReflection.GetGameType("ZSyncAnimation")), creature);

            float baseHp = ValheimReflection.GetFloatField(hum, "m_health");
            // Health is the Troll's health times CanCarpaniTrolle. A base of 100 with a multiplier
            // of 2.5 gives 250.
            ValheimReflection.SetFieldValue(hum, "m_health", baseHp * C("CanCarpaniTrolle"));
            ValheimReflection.SetFieldValue(hum, "m_name", MobName);
            ValheimReflection.SetFieldValue(hum, "m_eye", eyeGo.transform);
            if (ValheimReflection.Has(hum, "m_head")) ValheimReflection.SetFieldValue(hum, "m_head", head);

            // Koşu hızı: insan (draugr) hızı * boy oranı; en fazla 2.2x
            if (draugr)
            {
                var draugrHum = draugr.GetComponent(ValheimReflection.GetGameType("Humanoid"));
                // With h = 6.3, h/2 = 3.15 is capped at 2.2. With h = 4.0 the multiplier is 2.0.
                // Turning speeds are always 0.7 times the Draugr's. Without a Draugr, the speeds
                // copied from the Troll stay as they are.
                float mult = Math.Min(2.2f, h / 2f);
                foreach (var fn in new[] { "m_walkSpeed", "m_speed", "m_runSpeed" })
                    if (ValheimReflection.Has(draugrHum, fn)) ValheimReflection.SetFieldValue(hum, fn, ValheimReflection.GetFloatField(draugrHum, fn) * mult);
                foreach (var fn in new[] { "m_turnSpeed", "m_runTurnSpeed" })
                    if (ValheimReflection.Has(draugrHum, fn)) ValheimReflection.SetFieldValue(hum, fn, ValheimReflection.GetFloatField(draugrHum, fn) * 0.7f);
            }

            // efektleri Player'ınkilerle değiştir (ragdoll/ceset efektleri çıkarılır)
            HumanEffects(hum, player);
            // Passing null leaves every EffectList field on MonsterAI empty.
            HumanEffects(ai, null);

            Plugin.Log("Troll canı " + baseHp + " -> CynoFen canı " + (baseHp * C("CanCarpaniTrolle")));

            // s is the height ratio to the Troll. A 6.3 m creature over a 4.2 m Troll gives 1.5,
            // and attack reach scales by this.
            BuildAttacks(hum, h / trollH);

            // --- DÜŞÜRÜLER: Donmuratti Don %C ---
            var cdType = ValheimReflection.GetGameType("CharacterDrop");
            var cd = GetOrAdd(creature, cdType);
            // The drop is added only if the boxer already exists. The chance is a percentage
            // converted to a fraction, so 5 becomes 0.05. The new list replaces m_drops, so this
            // is the creature's only drop.
            if (boxer)
            {
                var drops = ValheimReflection.NewList(ValheimReflection.FType(cd, "m_drops"));
                var drop = Activator.CreateInstance(ValheimReflection.GetGameType("CharacterDrop+Drop"));
                ValheimReflection.SetFieldValue(drop, "m_prefab", boxer);
                ValheimReflection.SetFieldValue(drop, "m_amountMin", 1);
                ValheimReflection.SetFieldValue(drop, "m_amountMax", 1);
                ValheimReflection.SetFieldValue(drop, "m_chance", C("DusmeSansiYuzde") / 100f);
                ValheimReflection.SetFieldValue(drop, "m_onePerPlayer", false);
                ValheimReflection.SetFieldValue(drop, "m_levelMultiplier", false);
                drops.Add(drop);
                ValheimReflection.SetFieldValue(cd, "m_drops", drops);
            }
            // Cleared so later CopyComp calls outside this build do not filter against the Troll.
            srcRootForCopy = null;
            Plugin.Log("CynoFen kendi prefab'ıyla oluşturuldu.");
        }

        /// <summary>Kök altına ModelData'dan kemikli model + KarateAnim animasyonlarını kurar.</summary>
        static void BuildVisual(GameObject root, Material trollMat, int layer, float visScale, out Transform head)
        {
            // An intermediate object carries the uniform scale h / ModelData.ModelHeight, so bones
            // and mesh keep their own units.
            var visual = new GameObject("KarateciVisual");
            visual.transform.SetParent(root.transform, false);
            visual.transform.localScale = Vector3.one * visScale;
            visual.layer = layer;

            int n = ModelData.BoneCount;
            var bt = new Transform[n];
            for (int i = 0; i < n; i++)
            {
                var go = new GameObject(ModelData.boneNames[i]);
                go.layer = layer;
                // Bones are created in index order, and each one is parented to the bone at its
                // parent index. A non-negative parent index must therefore be lower than the
                // child's index, and a negative one attaches the bone to the scaled root.
                go.transform.SetParent(ModelData.parents[i] < 0 ? visual.transform : bt[ModelData.parents[i]], false);
                go.transform.localPosition = ModelData.restPos[i];
                go.transform.localRotation = ModelData.restRot[i];
                bt[i] = go.transform;
            }
            // Falls back to bone 0 when no bone is named Head.
            head = bt[Array.IndexOf(ModelData.boneNames, "Head") >= 0 ? Array.IndexOf(ModelData.boneNames, "Head") : 0];

            var binds = new Matrix4x4[n];
            for (int i = 0; i < n; i++)
                binds[i] = bt[i].worldToLocalMatrix * visual.transform.localToWorldMatrix;
            ModelData.mesh.bindposes = binds;

            var smr = (SkinnedMeshRenderer)visual.AddComponent(typeof(SkinnedMeshRenderer));
            Material mat;
            if (trollMat != null)
            {
                // Troll'ün materyali kopyalanır: tüm dokular temizlenir, ana doku ModelData dokusu olur
                mat = new Material(trollMat);
                // Every texture of the copied Troll material is cleared and only the main texture
                // is set, so no Troll normal or other map is left on the model. A white _Color
                // keeps the texture untinted.
                foreach (var p in mat.GetTexturePropertyNames()) mat.SetTexture(p, null);
                mat.SetTexture("_MainTex", ModelData.texture);
                if (mat.HasProperty("_Color")) mat.SetColor("_Color", new UnityEngine.Color(1f, 1f, 1f, 1f));
            }
            else
                throw new System.Exception("Troll materyali bulunamadı");
            mat.name = "KarateciMat";
            mat.hideFlags = HideFlags.DontUnloadUnusedAsset;
            smr.sharedMaterial = mat;
            smr.sharedMesh = ModelData.mesh;
            smr.bones = bt;
            smr.rootBone = bt[0];
            // Bounds are recalculated every frame, so the scaled, bone-driven mesh is not culled
            // on stale bounds.
            smr.updateWhenOffscreen = true;

            var anim = (KarateAnim)visual.AddComponent(typeof(KarateAnim));
            // KarateAnim receives the same bone array the renderer skins with.
            anim.bones = bt;
        }

        /// <summary>Troll'ün yakın dövüş saldırılarından yumruk, tekme ve çift yumruk saldırılarını üretir.</summary>
        static void BuildAttacks(Component hum, float s)
        {
            // Gathers the Troll's default and random weapon prefabs and skips null entries.
            var all = new List<GameObject>();
            foreach (var fn in new[] { "m_defaultItems", "m_randomWeapon" })
            {
                var arr = ValheimReflection.GetFieldOrPropertyValue(hum, fn) as GameObject[];
                if (arr != null) all.AddRange(arr.Where(x => x));
            }
            GameObject punchT = null, cleaveT = null;
            foreach (var go in all)
            {
                var sh = Shared(go);
                var atk = ValheimReflection.GetFieldOrPropertyValue(sh, "m_attack");
                var type = Convert.ToString(ValheimReflection.GetFieldOrPropertyValue(atk, "m_attackType"));
                // Any weapon with a projectile or a projectile attack type is skipped. The first
                // Area attack or slam-named weapon becomes the cleave template. The punch template
                // is the first remaining weapon, replaced by any later one whose name contains
                // punch.
                bool proj = ValheimReflection.GetFieldOrPropertyValue(atk, "m_attackProjectile") as GameObject != null || type.Contains("Projectile");
                if (proj) continue;
                var n = go.name.ToLowerInvariant();
                if (cleaveT == null && (type == "Area" || n.Contains("slam"))) { cleaveT = go; continue; }
                if (punchT == null || n.Contains("punch")) punchT = go;
            }
            // If only one template was found, it is used for both.
            if (punchT == null) punchT = cleaveT;
            if (cleaveT == null) cleaveT = punchT;
            if (punchT == null) { Plugin.Warn("Troll saldırıları bulunamadı, varsayılanlar kalıyor"); return; }
            Plugin.Log("Saldırı şablonları: " + punchT.name + " / " + cleaveT.name);

            // YUMRUK
            itemPunch = CloneAttack(punchT, "Karate_Yumruk", "karate_yumruk", 1.0f, 1.0f, s);
            // TEKME (yumruk şablonundan, daha güçlü ve uzun)
            itemKick = CloneAttack(punchT, "Karate_Tekme", "karate_tekme", 1.25f, 1.15f, s);
            // ÇİFT YUMRUK (alan saldırısı şablonundan)
            itemSlam = CloneAttack(cleaveT, "Karate_CiftYumruk", "karate_cift", 1.1f, 1.0f, s);

            // The Troll's own weapons are replaced, so the creature only uses these three attacks.
            ValheimReflection.SetFieldValue(hum, "m_defaultItems", new[] { itemPunch, itemKick, itemSlam });
            ValheimReflection.SetFieldValue(hum, "m_randomWeapon", new GameObject[0]);
        }

        static GameObject CloneAttack(GameObject t, string prefabName, string sharedName,
                                      float dmg, float range, float s)
        {
            // Cloned under the holder, which BuildCreature has already created, so each clone
            // stays inactive like the other prefabs.
            var go = (GameObject)UnityEngine.Object.Instantiate(t, holder.transform);
            go.name = prefabName;
            var sh = Shared(go);
            ValheimReflection.SetFieldValue(sh, "m_name", sharedName);
            // hasar çarpanı
            ValheimReflection.ScaleStruct(sh, "m_damages", dmg);
            var atk = ValheimReflection.GetFieldOrPropertyValue(sh, "m_attack");
            // Reach scales with height and has a floor. A base range of 2.0 with s = 1.5 gives
            // max(2.2, 3.3) = 3.3, and the kick's 1.15 factor raises that to 3.795. The AI range
            // uses the same pattern with a 1.9 floor.
            ValheimReflection.SetFieldValue(atk, "m_attackRange", Math.Max(2.2f, ValheimReflection.GetFloatField(atk, "m_attackRange") * s * 1.1f) * range);
            ValheimReflection.SetFieldValue(atk, "m_attackHeight", Math.Max(0.9f, ValheimReflection.GetFloatField(atk, "m_attackHeight") * s));
            ValheimReflection.SetFieldValue(atk, "m_attackOffset", ValheimReflection.GetFloatField(atk, "m_attackOffset") * s);
            ValheimReflection.SetFieldValue(sh, "m_aiAttackRange", Math.Max(1.9f, ValheimReflection.GetFloatField(sh, "m_aiAttackRange") * s) * range);
            ValheimReflection.SetFieldValue(sh, "m_aiAttackRangeMin", ValheimReflection.GetFloatField(sh, "m_aiAttackRangeMin") * s);
            // Start and trigger effects are emptied. Hit effects are kept, but ragdoll and tomb
            // entries are filtered out.
            foreach (var fn in new[] { "m_startEffect", "m_triggerEffect" })
                if (ValheimReflection.Has(atk, fn)) ValheimReflection.SetFieldValue(atk, fn, NewEffectList(null));
            foreach (var fn in new[] { "m_hitEffect", "m_hitTerrainEffect" })
                if (ValheimReflection.Has(atk, fn)) ValheimReflection.SetFieldValue(atk, fn, NewEffectList(ValheimReflection.GetFieldOrPropertyValue(atk, fn)));
            return go;
        }

        static int Biomes(params string[] names)
        {
            // ORs together the enum values of the given names. Names the Biome enum lacks are
            // skipped, so a list can name more biomes than exist. Flag values 2 and 4 combine to
            // 6.
            var bt = ValheimReflection.GetGameType("Heightmap+Biome");
            int r = 0;
            foreach (var n in names)
                if (Enum.GetNames(bt).Contains(n)) r |= Convert.ToInt32(Enum.Parse(bt, n));
            return r;
        }

        // ============================================================ DOĞAL DOĞMA (Troll özelliğinden)

        public static void OnSpawnSystem(object ss)
        {
            if (!creature) return;
            var lists = ValheimReflection.GetFieldOrPropertyValue(ss, "m_spawnLists") as IList;
            if (lists == null) return;
            // The template is the first spawner seen, unless a spawner uses a prefab named Troll.
            // The break only leaves the inner loop, so a Troll spawner in a later list replaces
            // one from an earlier list.
            if (spawnList == null)
            {
                object src = null;
                foreach (var sl in lists)
                {
                    var spawners = ValheimReflection.GetFieldOrPropertyValue(sl, "m_spawners") as IList;
                    if (spawners == null) continue;
                    foreach (var sp in spawners)
                    {
                        var spr = ValheimReflection.GetFieldOrPropertyValue(sp, "m_prefab") as GameObject;
                        if (src == null) src = sp;
                        if (spr && spr.name == "Troll") { src = sp; break; }
                    }
                }
                if (src == null) return;
                var s = ValheimReflection.Call(src, "Clone");
                ValheimReflection.SetFieldValue(s, "m_name", MobName);
                ValheimReflection.SetFieldValue(s, "m_enabled", true);
                ValheimReflection.SetFieldValue(s, "m_prefab", creature);
                ValheimReflection.SetFieldValue(s, "m_biome", Biomes("BlackForest", "Swamp", "Mountain", "Plains", "Mistlands", "AshLands", "DeepNorth"));
                // The float setting is truncated to an integer, so 2.9 becomes 2. The spawn chance
                // is passed as the configured percentage without division.
                ValheimReflection.SetFieldValue(s, "m_maxSpawned", (int)C("DogalMaksSayi"));
                ValheimReflection.SetFieldValue(s, "m_spawnInterval", C("DogalDogmaAraligiSn"));
                ValheimReflection.SetFieldValue(s, "m_spawnChance", C("DogalDogmaSansiYuzde"));
                ValheimReflection.SetFieldValue(s, "m_groupSizeMin", 1);
                ValheimReflection.SetFieldValue(s, "m_groupSizeMax", 1);
                ValheimReflection.SetFieldValue(s, "m_huntPlayer", false);
                ValheimReflection.SetFieldValue(s, "m_requiredGlobalKey", string.Empty);
                // ortam kısıtı kaldırılır
                if (ValheimReflection.Has(s, "m_requiredEnvironments"))
                    ValheimReflection.SetFieldValue(s, "m_requiredEnvironments", ValheimReflection.NewList(ValheimReflection.FType(s, "m_requiredEnvironments")));
                ValheimReflection.SetFieldValue(s, "m_spawnAtDay", true);
                ValheimReflection.SetFieldValue(s, "m_spawnAtNight", true);
                ValheimReflection.SetFieldValue(s, "m_inForest", true);
                ValheimReflection.SetFieldValue(s, "m_outsideForest", true);
                ValheimReflection.SetFieldValue(s, "m_minAltitude", -1f);
                ValheimReflection.SetFieldValue(s, "m_maxAltitude", 1000f);
                ValheimReflection.SetFieldValue(s, "m_minLevel", 1);
                ValheimReflection.SetFieldValue(s, "m_maxLevel", 3);

                // The spawner lives on a persistent object of its own. A new SpawnSystem gets this
                // same list added once if it is missing.
                var go = new GameObject("KarateciSpawnList");
                GameObject.DontDestroyOnLoad(go);
                spawnList = go.AddComponent(ValheimReflection.GetGameType("SpawnSystemList"));
                var ml = ValheimReflection.NewList(ValheimReflection.FType(spawnList, "m_spawners"));
                ml.Add(s);
                ValheimReflection.SetFieldValue(spawnList, "m_spawners", ml);
                Plugin.Log("Doğal doğma eklendi (Kara Orman ve sonrası, çayır hariç).");
            }
            if (!lists.Contains(spawnList)) lists.Add(spawnList);
        }

        // ============================================================ Troll BASKINI (forest trolls eventinden)

        public static void OnRandEventSystem(object res)
        {
            // The raid is disabled when BaskinAktif is below 0.5 or the creature was not built.
            // The name check stops the event from being added twice to the same list.
            if (!creature || C("BaskinAktif") < 0.5f) return;
            var events = ValheimReflection.GetFieldOrPropertyValue(res, "m_events") as IList;
            if (events == null) return;
            foreach (var e in events)
                if (Convert.ToString(ValheimReflection.GetFieldOrPropertyValue(e, "m_name")) == "cynofen_baskin") return;
            if (raidEvent == null)
            {
                object src = null;
                // Only events with a non-empty spawn list qualify as templates. The first one is
                // used unless an event named foresttrolls is found.
                foreach (var e in events)
                {
                    var spw = ValheimReflection.GetFieldOrPropertyValue(e, "m_spawn") as IList;
                    if (spw == null || spw.Count == 0) continue;
                    if (src == null) src = e;
                    if (Convert.ToString(ValheimReflection.GetFieldOrPropertyValue(e, "m_name")) == "foresttrolls") { src = e; break; }
                }
                if (src == null) return;
                var ev = ValheimReflection.Call(src, "Clone");
                ValheimReflection.SetFieldValue(ev, "m_name", "cynofen_baskin");
                ValheimReflection.SetFieldValue(ev, "m_enabled", true);
                ValheimReflection.SetFieldValue(ev, "m_random", true);
                ValheimReflection.SetFieldValue(ev, "m_startMessage", "CynoFen geliyor! Yer sarsılıyor!");
                ValheimReflection.SetFieldValue(ev, "m_endMessage", "CynoFen çekildi.");
                ValheimReflection.SetFieldValue(ev, "m_biome", Biomes("Meadows", "BlackForest", "Swamp", "Mountain", "Plains",
                    "Mistlands", "AshLands", "DeepNorth"));
                // Both key lists, where present, are set to require only defeated_eikthyr.
                foreach (var fn in new[] { "m_requiredGlobalKeys", "m_altRequiredPlayerKeysAny" })
                {
                    if (!ValheimReflection.Has(ev, fn)) continue;
                    var lst = ValheimReflection.NewList(ValheimReflection.FType(ev, fn));
                    lst.Add("defeated_eikthyr");
                    ValheimReflection.SetFieldValue(ev, fn, lst);
                }
                // The remaining key and known-item conditions are emptied, so they never block the
                // raid.
                foreach (var fn in new[] { "m_notRequiredGlobalKeys", "m_altNotRequiredPlayerKeys",
                    "m_altRequiredKnownItems", "m_altRequiredPlayerKeysAll", "m_altRequiredNotKnownItems" })
                    if (ValheimReflection.Has(ev, fn)) ValheimReflection.SetFieldValue(ev, fn, ValheimReflection.NewList(ValheimReflection.FType(ev, fn)));
                // Only the template's first spawn entry is cloned, so the raid spawns just
                // CynoFen.
                var origSpawn = ((IList)ValheimReflection.GetFieldOrPropertyValue(src, "m_spawn"))[0];
                var mine = ValheimReflection.Call(origSpawn, "Clone");
                ValheimReflection.SetFieldValue(mine, "m_name", MobName);
                ValheimReflection.SetFieldValue(mine, "m_prefab", creature);
                ValheimReflection.SetFieldValue(mine, "m_enabled", true);
                ValheimReflection.SetFieldValue(mine, "m_biome", Biomes("Meadows", "BlackForest", "Swamp", "Mountain", "Plains",
                    "Mistlands", "AshLands", "DeepNorth"));
                // Raid spawns come in groups of one to two at levels one to two, and they hunt the
                // player.
                ValheimReflection.SetFieldValue(mine, "m_maxSpawned", (int)C("BaskinMaksSayi"));
                ValheimReflection.SetFieldValue(mine, "m_groupSizeMin", 1);
                ValheimReflection.SetFieldValue(mine, "m_groupSizeMax", 2);
                ValheimReflection.SetFieldValue(mine, "m_huntPlayer", true);
                ValheimReflection.SetFieldValue(mine, "m_requiredGlobalKey", string.Empty);
                ValheimReflection.SetFieldValue(mine, "m_minLevel", 1);
                ValheimReflection.SetFieldValue(mine, "m_maxLevel", 2);
                var raidSpawns = ValheimReflection.NewList(ValheimReflection.FType(ev, "m_spawn"));
                raidSpawns.Add(mine);
                ValheimReflection.SetFieldValue(ev, "m_spawn", raidSpawns);
                raidEvent = ev;
            }
            // The cached event is added to each new event list that does not already contain the
            // name.
            events.Add(raidEvent);
            Plugin.Log("CynoFen baskını eklendi.");
        }

        /// <summary>Yerel oyuncu Donmuratti Don'u giydiyse true.</summary>
        public static bool LocalPlayerWearsBoxer()
        {
            // Reads the static local player, then the equipped leg item. Any item whose shared
            // display name equals BoxerName counts, not only the built prefab.
            var player = ValheimReflection.GetFieldOrPropertyValue(ValheimReflection.GetGameType("Player"), "m_localPlayer");
            if (player == null) return false;
            var item = ValheimReflection.GetFieldOrPropertyValue(player, "m_legItem");
            if (item == null) return false;
            return Convert.ToString(ValheimReflection.GetFieldOrPropertyValue(ValheimReflection.GetFieldOrPropertyValue(item, "m_shared"), "m_name")) == BoxerName;
        }
    }
}
