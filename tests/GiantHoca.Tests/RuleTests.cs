/*
 * Covers the edge cases behind the features: a broken model file, how clips are sampled, speed
 * thresholds and crossfades, how strikes hold before their hit, attacks that must not animate, the
 * raid switch, and Awake running again. Tests that change the model file or Plugin.Config restore
 * them in a finally block, because the Game fixture is shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Karateci;
using UnityEngine;
using Xunit;

namespace GiantHoca.Tests
{
    /// <summary>The rules and error paths that the jobs rest on.</summary>
    [Collection("Game")]
    public class RuleTests
    {
        private readonly Game g;
        public RuleTests(Game game) { g = game; }

        /// <summary>
        /// The object starts inactive, so Awake does not run until fill has added content;
        /// SetActive(true) then runs Awake with the plug-in's patch applied.
        /// </summary>
        private static T NewSystem<T>(Action<T> fill) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            var c = (T)go.AddComponent(typeof(T));
            fill(c);
            go.SetActive(true);
            return c;
        }

        [Fact]
        public void BrokenModel_StopsTheStart_WithAnError_AndNoPatch()
        {
            // The real model file is saved and written back in the finally block, so later tests
            // and runs still load.
            var bin = Path.Combine(Plugin.Dir, "karateci.bin");
            var keep = File.ReadAllBytes(bin);
            var idle = ModelData.clips["idle"];
            try
            {
                TestModel.Write(bin, "KRT0");
                // Only log text written after this point is checked.
                int from = g.Log.ToString().Length;
                // Adding Plugin to a new manager runs the plug-in's start again, the way
                // StartPlugins does, but this time it reads the corrupt file.
                new GameObject("BepInEx_Manager").AddComponent(typeof(Plugin));
                var log = g.Log.ToString().Substring(from);
                Assert.Contains("[Error] [Karateci] Yüklenemedi: System.Exception: karateci.bin bozuk", log);
                Assert.DoesNotContain("yüklendi.", log);
                // After the failed load, ModelData still holds the same clip objects as before.
                Assert.Same(idle, ModelData.clips["idle"]);
                foreach (var m in JobTests.Patched) Assert.Single(Harmony.GetPatchInfo(m).Postfixes);
            }
            finally { File.WriteAllBytes(bin, keep); }
        }

        [Fact]
        public void Sample_WrapsALoop_AndClampsAOneShot()
        {
            var sample = typeof(KarateAnim).GetMethod("Sample", BindingFlags.NonPublic | BindingFlags.Static);
            float At(string clip, float frame)
            {
                var rot = new Quaternion[ModelData.BoneCount];
                // frame / 30 turns a frame number into seconds. Sample fills one rotation per
                // bone, and bone 1's rotation gives the frame back.
                sample.Invoke(null, new object[] { ModelData.clips[clip], frame / 30f, rot, null });
                return TestModel.FrameOf(rot[1]);
            }
            // Idle loops over 30 frames, so frame 31.5 wraps to 1.5.
            Assert.Equal(1.5f, At("idle", 31.5f), 2);
            Assert.Equal(14.5f, At("idle", 29.5f), 2);     // halfway from the last frame back to the first
            // Punch does not loop, so frame 40 is held at the last frame, 29.
            Assert.Equal(29f, At("punch", 40f), 2);
        }

        [Fact]
        public void Locomotion_Thresholds_Crossfade_AndRates()
        {
            var mob = g.Spawn();
            var root = mob.Go.transform;
            // 0.25 body heights a second is below the walk threshold, and 0.35 is above it.
            Program.Frames(1f, root, mob.Speed(0.25f));
            Assert.Equal("idle", mob.Clip);
            int blended = 0;
            for (int i = 0; i < 30 && mob.Clip != "walk"; i++)
            {
                Program.Frames(Program.FrameTime, root, mob.Speed(0.35f));
                // A null clip means two poses are blended, so this counts the frames the crossfade
                // takes.
                if (mob.Clip == null) blended++;
            }
            Assert.Equal("walk", mob.Clip);
            Assert.InRange(blended, 5, 6);                   // 0.2 s at 30 fps
            // 3.3 still walks and 3.5 runs, so the run threshold lies between them.
            Program.Frames(1f, root, mob.Speed(3.3f));
            Assert.Equal("walk", mob.Clip);
            Program.Frames(1f, root, mob.Speed(3.5f));
            Assert.Equal("run", mob.Clip);

            // Rate measures how many animation frames pass per game frame. It takes the median of
            // 12 steps, which ignores the one step where a loop jumps back to frame 0. At normal
            // speed the rate is 1.
            float Rate(float body)
            {
                Program.Frames(1f, root, mob.Speed(body));
                var steps = new List<float>();
                for (int i = 0; i < 12; i++)
                {
                    float before = mob.Frame;
                    Program.Frames(Program.FrameTime, root, mob.Speed(body));
                    steps.Add(mob.Frame - before);
                }
                return steps.OrderBy(x => x).ElementAt(6);
            }
            Assert.Equal(1.5f, Rate(10f), 1);                // run, capped
            // 2.4 / 1.5 = 1.6.
            Assert.Equal(1.6f, Rate(2.4f), 1);               // walk at speed / 1.5
        }

        [Fact]
        public void Strike_HoldsBeforeItsHitFrame_UntilTheTriggerOr1_2s()
        {
            var mob = g.Spawn();
            var w = mob.Weapon("Karate_CiftYumruk");
            Assert.True(w.m_shared.m_attack.Start(mob.Humanoid, w));
            Program.Frames(1.5f);
            Assert.Equal("doubleslam", mob.Clip);
            Assert.Equal(22f, mob.Frame, 2);                 // hit frame 25, less three
            // The trigger releases the hold, and within 0.1 s the clip has passed the hit frame.
            w.m_shared.m_attack.OnAttackTrigger();
            Program.Frames(0.1f);
            Assert.True(mob.Frame > 24f);
            Program.Frames(1.5f);

            // With no trigger the strike still holds at 1.8 s, then carries on by itself before
            // 2.1 s.
            Assert.True(w.m_shared.m_attack.Start(mob.Humanoid, w));
            Program.Frames(1.8f);
            Assert.Equal(22f, mob.Frame, 2);
            Program.Frames(0.3f);
            Assert.True(mob.Frame > 23f);
        }

        [Fact]
        public void Attacks_ThatFailToStart_OrAreAnotherCreatures_PlayNothing()
        {
            var mob = g.Spawn();
            Program.Frames(0.5f);
            // Start with a null weapon fails, and a failed start must not play a strike.
            Assert.False(mob.Weapon("Karate_Yumruk").m_shared.m_attack.Start(mob.Humanoid, null));
            Program.Frames(0.3f);
            Assert.Equal("idle", mob.Clip);

            // A troll's punch goes through the same patched Attack methods but must not move the
            // CynoFen nearby.
            var troll = (Humanoid)UnityEngine.Object.Instantiate(g.Prefab("Troll"), new Vector3(2f, 0f, 0f), Quaternion.identity).GetComponent(typeof(Humanoid));
            var punch = Content.Data(troll.m_defaultItems[0]);
            Assert.True(punch.m_shared.m_attack.Start(troll, punch));
            punch.m_shared.m_attack.OnAttackTrigger();
            Program.Frames(0.3f);
            Assert.Equal("idle", mob.Clip);
        }

        [Fact]
        public void Raid_OnlyWhenBaskinAktifIsAtLeastHalf()
        {
            var keep = Plugin.Config["BaskinAktif"];
            try
            {
                // 0.4 is below the 0.5 cut, so no raid is added; 0.5 is enough.
                Plugin.Config["BaskinAktif"] = 0.4f;
                var off = NewSystem<RandEventSystem>(r => r.m_events.AddRange(g.Content.Events));
                Assert.DoesNotContain(off.m_events, e => e.m_name == "cynofen_baskin");
                Plugin.Config["BaskinAktif"] = 0.5f;
                var on = NewSystem<RandEventSystem>(r => r.m_events.AddRange(g.Content.Events));
                Assert.Single(on.m_events, e => e.m_name == "cynofen_baskin");
            }
            finally { Plugin.Config["BaskinAktif"] = keep; }
        }

        [Fact]
        public void ASecondAwake_AddsNothingTwice()
        {
            var s = g.Scene;
            foreach (var c in new Component[] { s.ZNetScene, s.ObjectDB, s.SpawnSystem, s.RandEventSystem })
                c.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, null);
            Assert.Equal(s.ZNetScene.m_prefabs.Distinct().Count(), s.ZNetScene.m_prefabs.Count);
            Assert.Equal(s.ObjectDB.m_items.Distinct().Count(), s.ObjectDB.m_items.Count);
            Assert.Single(s.ObjectDB.m_StatusEffects, e => e.name == "SE_DonMuratti");
            Assert.Single(s.SpawnSystem.m_spawnLists.SelectMany(l => l.m_spawners), x => x.m_name == "CynoFen");
            Assert.Single(s.RandEventSystem.m_events, e => e.m_name == "cynofen_baskin");

            // A new SpawnSystem given the same shared spawn list ends up with lists equal to the
            // scene's, so the CynoFen spawner already in that list is not added again.
            var other = NewSystem<SpawnSystem>(x => x.m_spawnLists.Add(g.Content.SpawnList));
            Assert.Equal(s.SpawnSystem.m_spawnLists, other.m_spawnLists);
        }
    }
}
