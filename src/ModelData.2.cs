using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

namespace Karateci
{
    /// <summary>
    /// One animation stored as baked per-frame keys.
    /// </summary>
    internal class Clip
    {
        public string name;
        public int frames;
        public float fps;
        public bool loop;
        public int hitFrame = -1;       // -1: darbe zamanlaması yok
        public Vector3[] rootPos;
        public Quaternion[] rot;        // kare-başına kemik kuaterniyonları
        /// <summary>
        /// Seconds from the first to the last frame. Example: 31 frames at 30 fps give 1 s.
        /// </summary>
        public float Length { get { return (frames - 1) / fps; } }
    }

    internal static class ModelData
    {
        public const float ModelHeight = 1.902f;

        public static string[] boneNames;
        public static int[] parents;
        public static Vector3[] restPos;
        public static Quaternion[] restRot;
        public static Mesh mesh;
        public static Texture2D texture;
        /// <summary>
        /// Keyed by clip name. A later clip with the same name replaces an earlier one.
        /// </summary>
        public static Dictionary<string, Clip> clips = new Dictionary<string, Clip>();

        // Darbenin tam o anı.
        private static readonly Dictionary<string, int> HitFrames = new Dictionary<string, int>
        {
            { "punch", 13 }, { "combo", 22 }, { "frontkick", 15 },
            { "roundhouse", 17 }, { "doubleslam", 25 },
        };

        /// <summary>
        /// Valid only after Load. Before that, boneNames is null and this throws.
        /// </summary>
        public static int BoneCount { get { return boneNames.Length; } }

        /// <summary>
        /// Reads a gzip-compressed stream: magic, bones, vertices, indices, clips, then the
        /// texture. Sections must stay in this order. The method returns true or throws.
        /// </summary>
        public static bool Load(string path)
        {
            byte[] data;
            using (var fs = File.OpenRead(path))
            using (var gz = new GZipStream(fs, CompressionMode.Decompress))
            using (var ms = new MemoryStream())
            {
                // The whole file is decompressed into memory before parsing starts.
                gz.CopyTo(ms); data = ms.ToArray();
            }
            var r = new BinaryReader(new MemoryStream(data));
            // A wrong magic throws before any static field is replaced.
            if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "KRT1")
                throw new Exception("karateci.bin bozuk");
            int bc = r.ReadInt32();
            boneNames = new string[bc]; parents = new int[bc];
            restPos = new Vector3[bc]; restRot = new Quaternion[bc];
            for (int i = 0; i < bc; i++)
            {
                boneNames[i] = Str(r); parents[i] = r.ReadInt32();
                restPos[i] = V3(r); restRot[i] = Q(r);
            }

            int vc = r.ReadInt32();
            var verts = new Vector3[vc]; var norms = new Vector3[vc];
            var uvs = new Vector2[vc]; var weights = new BoneWeight[vc];
            for (int i = 0; i < vc; i++)
            {
                verts[i] = V3(r); norms[i] = V3(r);
                uvs[i] = new Vector2(r.ReadSingle(), r.ReadSingle());
                // Each vertex stores four bone indices, then four weights.
                weights[i] = new BoneWeight
                {
                    boneIndex0 = r.ReadInt32(), boneIndex1 = r.ReadInt32(),
                    boneIndex2 = r.ReadInt32(), boneIndex3 = r.ReadInt32(),
                    weight0 = r.ReadSingle(), weight1 = r.ReadSingle(),
                    weight2 = r.ReadSingle(), weight3 = r.ReadSingle(),
                };
            }
            int idxCount = r.ReadInt32();
            var idx = new int[idxCount];
            for (int i = 0; i < idxCount; i++) idx[i] = r.ReadInt32();

            mesh = new Mesh();
            mesh.name = "KarateciMesh";
            mesh.vertices = verts; mesh.normals = norms; mesh.uv = uvs;
            // Vertices are assigned before triangles because Unity checks indices against the
            // current vertex count. idxCount must be a multiple of three.
            mesh.boneWeights = weights; mesh.triangles = idx;
            mesh.RecalculateBounds();
            mesh.hideFlags = HideFlags.HideAndDontSave;

            int cc = r.ReadInt32();
            for (int c = 0; c < cc; c++)
            {
                var clip = new Clip { name = Str(r), frames = r.ReadInt32(), fps = r.ReadSingle(), loop = r.ReadInt32() != 0 };
                clip.rootPos = new Vector3[clip.frames];
                // Frame-major layout: frame f, bone b sits at f*bc+b, which is the layout Sample
                // reads.
                clip.rot = new Quaternion[clip.frames * bc];
                for (int f = 0; f < clip.frames; f++)
                {
                    clip.rootPos[f] = V3(r);
                    for (int b = 0; b < bc; b++) clip.rot[f * bc + b] = Q(r);
                }
                int hf;
                // Hit frames come from the table above, not the file. Clips missing from it keep
                // -1.
                if (HitFrames.TryGetValue(clip.name, out hf)) clip.hitFrame = hf;
                clips[clip.name] = clip;
            }

            int w = r.ReadInt32(), h = r.ReadInt32();
            // 8-bit RGBA, 4 bytes per pixel. SetPixels32 fills from the bottom-left row.
            byte[] px = r.ReadBytes(w * h * 4);
            var cols = new Color32[w * h];
            for (int i = 0; i < cols.Length; i++)
                cols[i] = new Color32(px[i * 4], px[i * 4 + 1], px[i * 4 + 2], px[i * 4 + 3]);
            // true requests mipmaps, which Apply generates.
            texture = new Texture2D(w, h, TextureFormat.RGBA32, true);
            texture.name = "KarateciTex";
            texture.SetPixels32(cols); texture.Apply();
            // HideAndDontSave keeps these assets alive across scene loads and out of unused-asset
            // unloading.
            texture.hideFlags = HideFlags.HideAndDontSave;

            Plugin.Log("Model yüklendi: " + vc + " köşe, " + bc + " kemik, " + cc + " animasyon");
            return true;
        }

        /// <summary>
        /// Layout: width and height as int32 at offsets 0 and 4, then RGBA bytes from offset 8.
        /// Example: a 64×64 icon needs 8 + 16384 bytes.
        /// </summary>
        public static Sprite LoadIcon(string path)
        {
            byte[] d = File.ReadAllBytes(path);
            int w = BitConverter.ToInt32(d, 0), h = BitConverter.ToInt32(d, 4);
            var cols = new Color32[w * h];
            for (int i = 0; i < cols.Length; i++)
                cols[i] = new Color32(d[8 + i * 4], d[9 + i * 4], d[10 + i * 4], d[11 + i * 4]);
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, true);
            tex.SetPixels32(cols); tex.Apply();
            tex.hideFlags = HideFlags.HideAndDontSave;
            var sp = Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f));
            sp.name = "DonMurattiIcon";
            sp.hideFlags = HideFlags.HideAndDontSave;
            return sp;
        }

        /// <summary>
        /// An int32 length followed by UTF-8 bytes. This is not the 7-bit prefix
        /// BinaryReader.ReadString expects.
        /// </summary>
        private static string Str(BinaryReader r) { int n = r.ReadInt32(); return Encoding.UTF8.GetString(r.ReadBytes(n)); }
        private static Vector3 V3(BinaryReader r) { return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }
        /// <summary>
        /// Components are read in x, y, z, w order.
        /// </summary>
        private static Quaternion Q(BinaryReader r) { return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }
    }
}
