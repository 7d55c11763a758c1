/*
 * Each test checks one feature from the outside, by calling the game methods that the plug-in
 * patched and inspecting the scene that Game built. Expected numbers are read from Plugin.Config,
 * so they follow the config file that Game wrote. Some tests change shared state, such as the
 * local player, and put it back in a finally block.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Karateci;
using UnityEngine;
using Xunit;
using Biome = Heightmap.Biome;
using Object = UnityEngine.Object;

namespace GiantHoca.Tests
{
    /// <summary>One test a job of JOBS.md, through the methods that Harmony patched.</summary>
    [Collection("Game")]
    public class JobTests
    {
        private readonly Game g;
        public JobTests(Game game) { g = game; }

        /// <summary>
        /// Each of these must carry exactly one postfix from the plug-in. RuleTests reuses this
        /// list to check that a failed second start adds no patch.
        /// </summary>
        public static readonly MethodBase[] Patched =
        {
            typeof(ZNetScene).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic),
            typeof(ObjectDB).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic),
            typeof(ObjectDB).GetMethod("CopyOtherDB"),
            typeof(SpawnSystem).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic),
            typeof(RandEventSystem).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic),
            typeof(Attack).GetMethod("Start"),
            typeof(Attack).GetMethod("OnAttackTrigger"),
            typeof(SE_Rested).GetMethod("CalculateComfortLevel"),
        };

        /// <summary>
        /// The prefabs the plug-in adds besides CynoFen, which must reach both ZNetScene and
        /// ObjectDB.
        /// </summary>
        public static readonly string[] Items = { "DonMurattiDon", "Karate_Yumruk", "Karate_Tekme", "Karate_CiftYumruk" };

        [Fact]
        public void Start_LoadsModelAndIcon_InstallsEveryPatch_AndLogs()
        {
            // StartLog holds only what was printed during the start, so a warning from a later
            // test cannot fail this check.
            Assert.Contains("[Karateci] GiantHoca 2.0.0 yüklendi.", g.StartLog);
            Assert.DoesNotContain("[Warning]", g.StartLog);
            // Nine clips in the plug-in's own model, counted before Game swapped in the test
            // model.
            Assert.Equal(9, g.ModelClips);
            Assert.Equal(8, Builder.Icon.texture.width);
            foreach (var m in Patched)
                Assert.Equal("example.modder.gianthoca", Assert.Single(Harmony.GetPatchInfo(m).Postfixes).owner);
        }

        [Fact]
        public void Config_ReadsKnownKeys_AndRewritesEveryKey()
        {
            var c = Plugin.Config;
            Assert.Equal(2.5f, c["CanCarpaniTrolle"]);      // comma as the decimal point
            Assert.Equal(1.5f, c["TrolleGoreBoyOrani"]);
            Assert.Equal(50f, c["DusmeSansiYuzde"]);
            // Keys that are skipped keep the plug-in's defaults: 2 here, 10 and 0.15 below.
            Assert.Equal(2f, c["BaskinMaksSayi"]);          // two '=': skipped
            Assert.Equal(10f, c["DonEkstraZirh"]);          // bad number: skipped
            Assert.Equal(0.15f, c["DonHizBonusu"]);         // comment: skipped
            Assert.False(c.ContainsKey("Bilinmeyen"));
            var lines = File.ReadAllLines(g.ConfigFile);
            // The rewritten file has one line per known key plus one more line. Unknown keys and
            // hand-written comments are dropped.
            Assert.Equal(c.Count + 1, lines.Length);
            // Values are written with the invariant culture, so 2.5 comes back with a point
            // instead of the comma it was read with.
            foreach (var kv in c) Assert.Contains(kv.Key + " = " + kv.Value.ToString(CultureInfo.InvariantCulture), lines);
            Assert.DoesNotContain(lines, l => l.Contains("Bilinmeyen") || l.Contains("elle"));
        }

        [Fact]
        public void SceneRegistration_BuildsTheItemAndCynoFen()
        {
            var don = g.Prefab("DonMurattiDon");
            var s = Content.Shared(don);
            // Rags legs are the base item that the new material is compared against: a darker copy
            // with the same normal map.
            var rags = Content.Shared(g.Prefab("ArmorRagsLegs"));
            Assert.Equal("Donmuratti Don", s.m_name);
            Assert.Equal("$item_armorragslegs", rags.m_name);
            Assert.Equal(ItemDrop.ItemData.SharedData.ItemType.Legs, s.m_itemType);
            Assert.NotEmpty(s.m_description);
            Assert.Same(Builder.Icon, Assert.Single(s.m_icons));
            Assert.Equal("SE_DonMuratti", s.m_equipStatusEffect.name);
            Assert.Same(Builder.Icon, s.m_equipStatusEffect.m_icon);
            Assert.Equal(Plugin.Config["DonHizBonusu"], s.m_movementModifier);
            Assert.Equal("", s.m_setName);
            Assert.Null(s.m_setStatusEffect);
            var mat = ((Renderer)don.GetComponentsInChildren(typeof(Renderer), true).Single()).sharedMaterial;
            Assert.Same(s.m_armorMaterial, mat);
            Assert.NotSame(rags.m_armorMaterial, mat);
            var dark = ((Texture2D)mat.GetTexture("_MainTex")).GetPixels32()[0];
            var light = ((Texture2D)rags.m_armorMaterial.GetTexture("_MainTex")).GetPixels32()[0];
            // Every colour channel of the first pixel must be under a quarter of the rags value,
            // with alpha unchanged.
            Assert.True(dark.r < light.r / 4 && dark.g < light.g / 4 && dark.b < light.b / 4 && dark.a == light.a);
            Assert.Same(rags.m_armorMaterial.GetTexture("_BumpMap"), mat.GetTexture("_BumpMap"));

            var mob = g.Prefab("CynoFen");
            var hum = (Humanoid)mob.GetComponent(typeof(Humanoid));
            var troll = (Humanoid)g.Prefab("Troll").GetComponent(typeof(Humanoid));
            var draugr = (Humanoid)g.Prefab("Draugr").GetComponent(typeof(Humanoid));
            var trollHeight = ((CapsuleCollider)troll.GetComponentInParent(typeof(CapsuleCollider))).height;
            // Sizes are taken from the troll: with TrolleGoreBoyOrani 1.5, the capsule is 1.5
            // times as tall, and below, CanCarpaniTrolle 2.5 gives 2.5 times the troll's health.
            Assert.Equal(trollHeight * Plugin.Config["TrolleGoreBoyOrani"], ((CapsuleCollider)mob.GetComponent(typeof(CapsuleCollider))).height, 3);
            Assert.Equal(troll.m_health * Plugin.Config["CanCarpaniTrolle"], hum.m_health);
            // Walk and run speeds are both scaled from the Draugr's by one factor, and the result
            // must run faster than it.
            Assert.Equal(hum.m_walkSpeed / draugr.m_walkSpeed, hum.m_runSpeed / draugr.m_runSpeed, 3);
            Assert.True(hum.m_runSpeed > draugr.m_runSpeed);
            Assert.Equal(new[] { "vfx_player_death" }, hum.m_deathEffects.m_effectPrefabs.Select(e => e.m_prefab.name));
            Assert.Equal(new[] { "vfx_player_hit" }, hum.m_hitEffects.m_effectPrefabs.Select(e => e.m_prefab.name));
            var anim = (KarateAnim)mob.GetComponentsInChildren(typeof(KarateAnim), true).Single();
            Assert.Equal(new[] { "Root", "Head" }, anim.bones.Select(b => b.name));
            Assert.Same(anim.bones[1], hum.m_head);
            Assert.Equal(new[] { "karate_yumruk", "karate_tekme", "karate_cift" }, hum.m_defaultItems.Select(i => Content.Shared(i).m_name));
            Assert.Equal(Attack.AttackType.Area, Content.Shared(hum.m_defaultItems[2]).m_attack.m_attackType);
            // The troll's own punch keeps its name, so building the new attacks did not alter the
            // troll's items.
            Assert.Equal("$item_troll_punch", Content.Shared(troll.m_defaultItems[0]).m_name);
            Assert.Empty(hum.m_randomWeapon);
            var drop = Assert.Single(((CharacterDrop)mob.GetComponent(typeof(CharacterDrop))).m_drops);
            Assert.Same(don, drop.m_prefab);
            // DusmeSansiYuzde 50 is a percentage, so the drop chance is 0.5.
            Assert.Equal(Plugin.Config["DusmeSansiYuzde"] / 100f, drop.m_chance);

            foreach (var name in Items.Append("CynoFen"))
                Assert.Contains(g.Scene.ZNetScene.m_namedPrefabs[name.GetStableHashCode()], g.Scene.ZNetScene.m_prefabs);
        }

        [Fact]
        public void ItemDatabase_HoldsTheItems_TheEffect_AndTheArmor()
        {
            var db = g.Scene.ObjectDB;
            Assert.Same(db, ObjectDB.instance);
            foreach (var name in Items)
                Assert.Contains(db.m_itemByHash[name.GetStableHashCode()], db.m_items);
            var se = Assert.Single(db.m_StatusEffects, e => e.name == "SE_DonMuratti");
            // Full upgrade, best of each slot: helmet 17, chest 20, legs 16; Wood is no armor.
            Assert.Equal(53f + Plugin.Config["DonEkstraZirh"], Content.Shared(g.Prefab("DonMurattiDon")).m_armor);

            // CopyOtherDB from a database that the plug-in never saw.
            var go = new GameObject("db");
            // Unity calls Awake on components of an inactive object only once it is activated. So
            // neither ObjectDB here runs its patched Awake, and only CopyOtherDB can add the
            // plug-in's entries.
            go.SetActive(false);
            var plain = (ObjectDB)go.AddComponent(typeof(ObjectDB));
            plain.m_items.AddRange(g.Content.Items);
            var copy = (ObjectDB)go.AddComponent(typeof(ObjectDB));
            copy.CopyOtherDB(plain);
            Assert.Contains(g.Prefab("DonMurattiDon"), copy.m_items);
            Assert.Contains(se, copy.m_StatusEffects);
        }

        [Fact]
        public void NaturalSpawning_FromTheTrollSpawner()
        {
            var sp = Program.Spawner(g.Scene.SpawnSystem, "CynoFen");
            Assert.Same(g.Prefab("CynoFen"), sp.m_prefab);
            // Every biome listed here except Meadows must be set.
            foreach (var b in new[] { Biome.BlackForest, Biome.Swamp, Biome.Mountain, Biome.Plains, Biome.Mistlands, Biome.AshLands, Biome.DeepNorth })
                Assert.True(sp.m_biome.HasFlag(b));
            Assert.False(sp.m_biome.HasFlag(Biome.Meadows));
            // None of the Dogal keys are in the config file, so these checks compare against the
            // plug-in's defaults.
            Assert.Equal((int)Plugin.Config["DogalMaksSayi"], sp.m_maxSpawned);
            Assert.Equal(Plugin.Config["DogalDogmaAraligiSn"], sp.m_spawnInterval);
            Assert.Equal(Plugin.Config["DogalDogmaSansiYuzde"], sp.m_spawnChance);
            Assert.Empty(sp.m_requiredEnvironments);
            // The CynoFen spawner is set up separately from the troll spawner, which keeps its
            // Misty requirement while CynoFen has none.
            Assert.Equal(new[] { "Misty" }, Program.Spawner(g.Scene.SpawnSystem, "Troll").m_requiredEnvironments);
        }

        [Fact]
        public void Raid_FromForestTrolls_SpawnsOnlyCynoFen()
        {
            var events = g.Scene.RandEventSystem.m_events;
            var raid = Assert.Single(events, e => e.m_name == "cynofen_baskin");
            Assert.Equal(new[] { "defeated_eikthyr" }, raid.m_requiredGlobalKeys);
            Assert.Empty(raid.m_notRequiredGlobalKeys);
            Assert.Empty(raid.m_altRequiredKnownItems);
            var spawn = Assert.Single(raid.m_spawn);
            Assert.Same(g.Prefab("CynoFen"), spawn.m_prefab);
            // Here 2, because the config line with two '=' was skipped.
            Assert.Equal((int)Plugin.Config["BaskinMaksSayi"], spawn.m_maxSpawned);
            var trolls = Assert.Single(events, e => e.m_name == "foresttrolls");
            // The original forest trolls raid keeps its own spawns and key.
            Assert.Equal(new[] { "Troll", "Greyling" }, trolls.m_spawn.Select(x => x.m_prefab.name));
            Assert.Equal(new[] { "defeated_bonemass" }, trolls.m_requiredGlobalKeys);
        }

        [Fact]
        public void KarateStrikes_ByTheWeaponsName()
        {
            var mob = g.Spawn();
            // Which clips may play depends on the weapon's name. A strike must be showing 0.2 s
            // after Start and be back to idle 1.5 s after the trigger.
            foreach (var (item, clips) in new[] { ("Karate_Tekme", "frontkick roundhouse"), ("Karate_CiftYumruk", "doubleslam"), ("Karate_Yumruk", "punch combo") })
            {
                var w = mob.Weapon(item);
                Assert.True(w.m_shared.m_attack.Start(mob.Humanoid, w));
                Program.Frames(0.2f);
                Assert.Contains(mob.Clip, clips.Split(' '));
                w.m_shared.m_attack.OnAttackTrigger();
                Program.Frames(1.5f);
                Assert.Equal("idle", mob.Clip);
            }
        }

        [Fact]
        public void Locomotion_IdleWalkRun_ByGroundSpeed()
        {
            var mob = g.Spawn();
            Program.Frames(1f);
            Assert.Equal("idle", mob.Clip);
            // At 1.5 body heights a second the creature walks, and at 5 it runs; RuleTests checks
            // the exact thresholds.
            Program.Frames(1f, mob.Go.transform, mob.Speed(1.5f));
            Assert.Equal("walk", mob.Clip);
            Program.Frames(1f, mob.Go.transform, mob.Speed(5f));
            Assert.Equal("run", mob.Clip);
            Program.Frames(1f);
            Assert.Equal("idle", mob.Clip);
        }

        [Fact]
        public void Death_LeavesACorpseThatPlaysDeath_AndGoesAfter12s()
        {
            var mob = g.Spawn();
            mob.Go.transform.position = new Vector3(3f, 0f, 4f);
            // A scale of 2 checks that the corpse copies the world scale and not only the
            // position.
            mob.Go.transform.localScale = new Vector3(2f, 2f, 2f);
            var scale = mob.Anim.transform.lossyScale;
            mob.Humanoid.OnDeath();
            Time.Frame(Program.FrameTime);
            // The creature is gone one frame after OnDeath. A destroyed Unity object compares as
            // false.
            Assert.False(mob.Go);
            var corpse = Object.FindObjectsOfType(typeof(KarateAnim)).Cast<KarateAnim>().Single(a => a.corpse);
            Assert.Equal(3f, corpse.transform.position.x, 3);
            Assert.Equal(4f, corpse.transform.position.z, 3);
            Assert.Equal(scale.y, corpse.transform.lossyScale.y, 3);
            // Two seconds is longer than the 30 frames of the death clip, which does not loop, so
            // the corpse holds the last frame, 29.
            Program.Frames(2f);
            Assert.Equal("death", TestModel.ClipOf(corpse.bones[0].localRotation));
            Assert.Equal(TestModel.Frames - 1, TestModel.FrameOf(corpse.bones[1].localRotation), 2);
            // About 11.5 s after death the corpse is still there, and by about 12.1 s it is gone.
            Program.Frames(9.5f);
            Assert.True(corpse);
            Program.Frames(0.6f);
            Assert.False(corpse);
        }

        [Fact]
        public void Comfort_WhileTheLocalPlayerWearsTheItem()
        {
            var player = (Player)Object.Instantiate(g.Prefab("Player"), new Vector3(0f, 0f, 0f), Quaternion.identity).GetComponent(typeof(Player));
            var drop = ((CharacterDrop)g.Prefab("CynoFen").GetComponent(typeof(CharacterDrop))).m_drops[0].m_prefab;
            var don = Content.Data(Object.Instantiate(drop, new Vector3(0f, 0f, 0f), Quaternion.identity));
            // Player.m_localPlayer is static and shared by the collection, so it is restored in
            // the finally block.
            var keep = Player.m_localPlayer;
            try
            {
                Player.m_localPlayer = player;
                // 1 is this player's comfort with nothing worn.
                Assert.Equal(1, SE_Rested.CalculateComfortLevel(player));
                player.m_legItem = don;
                Assert.Equal(1 + 3, SE_Rested.CalculateComfortLevel(player));   // DonKonforBonusu 3,9 truncated
                player.m_legItem = Content.Data(g.Prefab("ArmorRagsLegs"));
                // Other leg items give no bonus.
                Assert.Equal(1, SE_Rested.CalculateComfortLevel(player));
                player.m_legItem = don;
                Player.m_localPlayer = null;
                // The bonus counts only while the wearer is the local player.
                Assert.Equal(1, SE_Rested.CalculateComfortLevel(player));
            }
            finally { Player.m_localPlayer = keep; }
        }
    }
}
