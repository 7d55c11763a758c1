/*
 * Shared test setup. Game starts the plug-in once, with a config file written to a fresh temp
 * folder and console output captured in Log. It then swaps in a generated model and builds the
 * scene that all tests use. Mob wraps one spawned CynoFen and reads the playing clip and frame
 * back from bone rotations, which TestModel encodes when it writes that model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Karateci;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace GiantHoca.Tests
{
    /// <summary>
    /// Starts the plug-in once for the run, through the stand-in game as the start does, with a
    /// config file written here; then loads the test model and activates the start's scene.
    /// </summary>
    public sealed class Game
    {
        /// <summary>
        /// Each line is one parsing case: a comma decimal point, no spaces around '=', a second
        /// '=', an unknown key, a non-number, a commented-out key, and a fraction that the comfort
        /// test expects to be cut to 3.
        /// </summary>
        public const string Config =
            "# elle yazılmış yorum\n" +
            "CanCarpaniTrolle = 2,5\n" +
            "TrolleGoreBoyOrani=1.5\n" +
            "DusmeSansiYuzde = 50\n" +
            "BaskinMaksSayi = 3 = 4\n" +
            "Bilinmeyen = 7\n" +
            "DonEkstraZirh = çok\n" +
            "# DonHizBonusu = 9\n" +
            "DonKonforBonusu = 3,9\n";

        /// <summary>
        /// A new GUID each run, so no config file is left over from a previous run.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "gianthoca-" + Guid.NewGuid().ToString("N"));
        public readonly StringWriter Log = new StringWriter();
        public readonly string StartLog;
        public readonly int ModelClips;
        public readonly Content Content;
        public readonly Scene Scene;

        public Game()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "BepInEx", "config"));
            File.WriteAllText(ConfigFile, Config);
            // Redirected before the start so the plug-in's log lines land in Log. StartLog takes a
            // copy right away, so output from later tests never mixes into it.
            Console.SetOut(Log);
            Program.StartPlugins(Dir);
            StartLog = Log.ToString();
            // Read before Load replaces the clips, so this counts the clips of the model the
            // plug-in loaded at start.
            ModelClips = ModelData.clips.Count;
            // From here on every creature animates with TestModel's poses, which is what lets
            // Mob.Clip and Mob.Frame read the animation state.
            ModelData.Load(TestModel.Write(Path.Combine(Dir, "test.bin")));
            Content = new Content();
            Scene = new Scene(Content);
        }

        /// <summary>
        /// Written by the constructor before StartPlugins, so the plug-in reads it at start; the
        /// plug-in also rewrites it.
        /// </summary>
        public string ConfigFile => Path.Combine(Dir, "BepInEx", "config", "com.example.gianthoca.cfg");

        public GameObject Prefab(string name) => Scene.ZNetScene.m_namedPrefabs[name.GetStableHashCode()];

        /// <summary>A CynoFen from the plug-in's spawner, after its first frame.</summary>
        public Mob Spawn()
        {
            var go = Object.Instantiate(Program.Spawner(Scene.SpawnSystem, "CynoFen").m_prefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
            // One frame, so the new creature's components have run once before a test inspects it.
            Time.Frame(Program.FrameTime);
            return new Mob(go);
        }
    }

    /// <summary>
    /// Every test class marked [Collection("Game")] gets this one Game instance, and xUnit runs
    /// tests in one collection one at a time. This matters because they share Console,
    /// Plugin.Config and other statics.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<Game>
    {
    }

    public sealed class Mob
    {
        public readonly GameObject Go;
        public readonly Humanoid Humanoid;
        public readonly KarateAnim Anim;

        public Mob(GameObject go)
        {
            Go = go;
            Humanoid = (Humanoid)go.GetComponent(typeof(Humanoid));
            Anim = (KarateAnim)go.GetComponentsInChildren(typeof(KarateAnim), false)[0];
        }

        /// <summary>The clip whose pose bone 0 holds, or null while two are blended.</summary>
        public string Clip => TestModel.ClipOf(Anim.bones[0].localRotation);
        /// <summary>
        /// Bone 1 turns 2 degrees a frame, and FrameOf returns the half angle, so at frame 10 the
        /// turn is 20 degrees and Frame gives 10.
        /// </summary>
        public float Frame => TestModel.FrameOf(Anim.bones[1].localRotation);

        /// <summary>Ground speed in m/s that gives the body speed (body heights a second).</summary>
        public float Speed(float body) => body * Anim.transform.lossyScale.y;

        public ItemDrop.ItemData Weapon(string itemName) =>
            Content.Data(Humanoid.m_defaultItems.First(i => i.name == itemName));
    }

    /// <summary>
    /// Writes a KRT1 model: bones Root and Head; in each clip bone 0 turns about Y by the clip's own
    /// angle, and bone 1 about X by 2 degrees a frame, so the clip and frame show in the pose.
    /// </summary>
    public static class TestModel
    {
        public static readonly string[] Clips =
            { "idle", "walk", "run", "punch", "combo", "frontkick", "roundhouse", "doubleslam", "death" };
        public const int Frames = 30;

        /// <summary>
        /// Gives idle 10 degrees, walk 30, and so on up to death at 170. That leaves 20 degrees
        /// between clips, far wider than the 0.1 tolerance in ClipOf.
        /// </summary>
        static float Angle(int clip) => 10f + 20f * clip;

        static Quaternion Turn(float degrees, bool aboutY)
        {
            // h is half the angle in radians, as a unit quaternion stores sin and cos of the half
            // angle.
            float h = degrees * (float)Math.PI / 360f, s = (float)Math.Sin(h);
            return new Quaternion(aboutY ? 0f : s, aboutY ? s : 0f, 0f, (float)Math.Cos(h));
        }

        public static string ClipOf(Quaternion q)
        {
            // Atan2 of y and w recovers the half angle; doubling it gives the full turn that Angle
            // produced.
            float a = 2f * (float)(Math.Atan2(q.y, q.w) * 180.0 / Math.PI);
            for (int c = 0; c < Clips.Length; c++)
                if (Math.Abs(a - Angle(c)) < 0.1f) return Clips[c];
            return null;
        }

        /// <summary>
        /// Not doubled: the half angle in degrees equals the frame number, because Write turns bone
        /// 1 by 2 degrees a frame.
        /// </summary>
        public static float FrameOf(Quaternion q) => (float)(Math.Atan2(q.x, q.w) * 180.0 / Math.PI);

        /// <summary>
        /// The stream starts with the magic text, then two bones, each with a name, a parent index
        /// (-1 for Root), a position and a rotation. After that come three vertices, one triangle
        /// and the clips. The magic parameter lets RuleTests write a file with a wrong header.
        /// </summary>
        public static string Write(string path, string magic = "KRT1")
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            void Str(string s) { var b = Encoding.UTF8.GetBytes(s); w.Write(b.Length); w.Write(b); }
            void Floats(params float[] v) { foreach (var x in v) w.Write(x); }
            void Rot(Quaternion q) => Floats(q.x, q.y, q.z, q.w);
            w.Write(Encoding.ASCII.GetBytes(magic));
            w.Write(2);
            Str("Root"); w.Write(-1); Floats(0f, 0f, 0f); Rot(Quaternion.identity);
            Str("Head"); w.Write(0); Floats(0f, 1.7f, 0f); Rot(Quaternion.identity);
            w.Write(3);
            for (int v = 0; v < 3; v++)
            {
                Floats(v * 0.1f, v, 0f, 0f, 0f, 1f, 0f, 0f);
                w.Write(v == 0 ? 0 : 1); w.Write(0); w.Write(0); w.Write(0);
                Floats(1f, 0f, 0f, 0f);
            }
            w.Write(3); w.Write(0); w.Write(1); w.Write(2);
            w.Write(Clips.Length);
            for (int c = 0; c < Clips.Length; c++)
            {
                // Each clip has a frame count, 30 fps and a loop flag; only the first three, idle,
                // walk and run, loop. RuleTests.Sample checks this: idle wraps while punch holds
                // its last frame.
                Str(Clips[c]); w.Write(Frames); w.Write(30f); w.Write(c < 3 ? 1 : 0);
                for (int f = 0; f < Frames; f++)
                {
                    // Each frame is a zero position followed by one rotation per bone: bone 0
                    // keeps the clip's angle and bone 1 takes the frame's.
                    Floats(0f, 0f, 0f);
                    Rot(Turn(Angle(c), true));
                    Rot(Turn(2f * f, false));
                }
            }
            w.Write(1); w.Write(1); w.Write(new byte[] { 255, 255, 255, 255 });
            // The whole stream is gzip-compressed into the file, and the path is returned so calls
            // can be chained into ModelData.Load.
            using (var gz = new GZipStream(File.Create(path), CompressionMode.Compress))
                gz.Write(ms.ToArray(), 0, (int)ms.Length);
            return path;
        }
    }
}
