// Plain stand-in for the Unity engine, written for this plug-in's calls: meshes, textures as
// pixel arrays, materials as named textures and colours, renderers and sprites. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices;
        public Vector3[] normals;
        public Vector2[] uv;
        public BoneWeight[] boneWeights;
        public int[] triangles;
        public Matrix4x4[] bindposes;

        /// <summary>Bounds serve only a renderer, which this stand-in has not.</summary>
        public void RecalculateBounds() { }
    }

    public class Texture : Object
    {
        internal Color32[] pixels;
        public int width { get; private set; }
        public int height { get; private set; }

        internal Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }
    }

    public sealed class Texture2D : Texture
    {
        /// <summary>
        /// Format and mipChain are ignored: one Color32 per pixel and no mip levels, unlike Unity
        /// when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height) { }

        public void SetPixels32(Color32[] colors) => Array.Copy(colors, pixels, pixels.Length);
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        /// <summary>Copies the rectangle of RenderTexture.active to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    pixels[(destY + y) * width + destX + x] = src.pixels[((int)source.y + y) * src.width + (int)source.x + x];
        }

        /// <summary>Uploads to the GPU in Unity; the pixels here are already in place.</summary>
        public void Apply() { }
    }

    public sealed class RenderTexture : Texture
    {
        private RenderTexture(int width, int height) : base(width, height) { }

        public static RenderTexture active { get; set; }
        /// <summary>
        /// Always a new texture, depthBuffer ignored, and release does nothing; Unity pools
        /// temporary textures for reuse.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        /// <summary>Copies the source's pixels into the target, scaled to its size.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Nearest-pixel sampling, and RenderTexture.active stays unchanged, whereas Unity's
            // Blit makes dest the active render target.
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.pixels[y * dest.width + x] = source.pixels[y * source.height / dest.height * source.width + x * source.width / dest.width];
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Never null here; Unity returns null for an unknown shader name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public sealed class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Shader shader) { name = shader.name; }

        public Material(Material source)
        {
            name = source.name;
            textures = new Dictionary<string, Texture>(source.textures);
            colors = new Dictionary<string, Color>(source.colors);
        }

        public string[] GetTexturePropertyNames() => textures.Keys.ToArray();
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        /// <summary>
        /// Sees only properties set on this material; Unity also sees the shader's declared
        /// properties.
        /// </summary>
        public bool HasProperty(string name) => textures.ContainsKey(name) || colors.ContainsKey(name);
        public void SetColor(string name, Color value) => colors[name] = value;
    }

    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[0];

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set => m_Materials = new[] { value };
        }

        /// <summary>Gets and sets a copy of the array.</summary>
        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = (Material[])value.Clone();
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones;
        public Transform rootBone;
        public bool updateWhenOffscreen;
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }
}
