// Stand-in for the Unity engine's art and renderers: Sprite, Texture, Texture2D, RenderTexture,
// Material, Shader and Mesh are blank placeholders with a name; Renderer and SpriteRenderer are
// plain holders of their state. Nothing is drawn.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        [SerializeField] private int m_Width = 1;
        [SerializeField] private int m_Height = 1;
        public int width { get { return m_Width; } protected set { m_Width = value; } }
        public int height { get { return m_Height; } protected set { m_Height = value; } }
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public class Texture2D : Texture
    {
        /// <summary>
        /// The format and mipChain arguments are ignored, and no pixel data is kept. Only the size
        /// is stored.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }
        internal Texture2D() { }
        /// <summary>Copies pixels from the active RenderTexture; both are blank here.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
        /// <summary>A blank (black) PNG of the texture's size: 8-bit RGB, rows of zeros.</summary>
        public byte[] EncodeToPNG()
        {
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8;
            header[9] = 2;
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                zlib.Write(new byte[(width * 3 + 1) * height]);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteChunk(Stream png, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 4];
            Encoding.ASCII.GetBytes(type).CopyTo(chunk, 0);
            data.CopyTo(chunk, 4);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in chunk)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var number = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
            png.Write(number);
            png.Write(chunk);
            BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
            png.Write(number);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        internal RenderTexture() { }
        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object { }
    public class Shader : Object { }
    public class Mesh : Object { }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        [SerializeField] private Shader m_Shader;
        [SerializeField] private Color m_Color = Color.white;

        internal Material() { }
        public Material(Material source)
        {
            name = source.name; m_Shader = source.m_Shader; m_Color = source.m_Color;
            foreach (var pair in source.m_Colors) m_Colors[pair.Key] = pair.Value;
        }
        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public void SetColor(string name, Color value) { if (name == "_Color") m_Color = value; else m_Colors[name] = value; }
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
        public Vector3 extents { get { return size * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
        public void SetMinMax(Vector3 min, Vector3 max) { size = max - min; center = min + size * 0.5f; }
        public bool Contains(Vector3 p)
        {
            Vector3 a = min, b = max;
            return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z;
        }
        public bool Intersects(Bounds other)
        {
            return min.x <= other.max.x && max.x >= other.min.x && min.y <= other.max.y && max.y >= other.min.y && min.z <= other.max.z && max.z >= other.min.z;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private Material m_Material;
        [SerializeField] private bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        /// <summary>
        /// Unlike Unity, reading material here returns the stored instance itself rather than a
        /// per-renderer copy.
        /// </summary>
        public Material material { get { return m_Material; } set { m_Material = value; } }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        /// <summary>The renderer's materials; one slot, the material.</summary>
        public Material[] materials
        {
            get { return m_Material == null ? new Material[0] : new[] { m_Material }; }
            // Only the first element is kept, so a renderer here holds at most one material, where
            // Unity allows several.
            set { m_Material = value != null && value.Length > 0 ? value[0] : null; }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }
}
