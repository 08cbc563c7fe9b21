// Stand-in for UnityEngine (Unity engine): textures, sprites, materials and renderers (inert holders; Texture2D keeps pixels).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7,
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false)
        {
        }

        /// <summary>
        /// textureFormat and mipChain are ignored: pixels are always kept as Color32, while Unity
        /// allocates the texture in the asked format and with mipmaps when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
        }

        private void Resize(int w, int h)
        {
            width = Math.Max(w, 1);
            height = Math.Max(h, 1);
            pixels = new Color32[width * height];
        }

        public void SetPixel(int x, int y, Color c)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = c;
            }
        }

        public void Apply()
        {
        }

        /// <summary>
        /// Unlike Unity, which decodes PNG and JPEG pixels, this stub reads only the width and
        /// height from a PNG header and leaves every pixel zero; any other data of 24 bytes or
        /// more, JPEG included, gives a blank 8x8 texture and still returns true.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24)
            {
                return false;
            }
            bool png = data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            if (png)
            {
                Resize(ReadBigEndian(data, 16), ReadBigEndian(data, 20));
            }
            else
            {
                Resize(8, 8);
            }
            return true;
        }

        private static int ReadBigEndian(byte[] d, int at) => (d[at] << 24) | (d[at + 1] << 16) | (d[at + 2] << 8) | d[at + 3];

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 p = pixels[y * width + x];
                    raw.WriteByte(p.r);
                    raw.WriteByte(p.g);
                    raw.WriteByte(p.b);
                    raw.WriteByte(p.a);
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true))
            {
                raw.Position = 0;
                raw.CopyTo(zs);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var ihdr = new byte[13];
            WriteBigEndian(ihdr, 0, width);
            WriteBigEndian(ihdr, 4, height);
            ihdr[8] = 8;
            ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void WriteBigEndian(byte[] d, int at, int v)
        {
            d[at] = (byte)(v >> 24);
            d[at + 1] = (byte)(v >> 16);
            d[at + 2] = (byte)(v >> 8);
            d[at + 3] = (byte)v;
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++)
            {
                head[4 + i] = (byte)type[i];
            }
            s.Write(head);
            s.Write(data);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in head.Skip(4).Concat(data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            var tail = new byte[4];
            WriteBigEndian(tail, 0, (int)~crc);
            s.Write(tail);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        public bool Create() => true;

        public void Release()
        {
        }
    }

    public class CustomRenderTexture : RenderTexture
    {
        public CustomRenderTexture(int width, int height) : base(width, height, 0, RenderTextureFormat.Default)
        {
        }

        public Color initializationColor { get; set; }

        public void Update()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name ?? "" };
    }

    public class Shader : Object
    {
        private static readonly List<string> ids = new List<string>();

        /// <summary>
        /// Unity returns null for a shader name it cannot find; this stub returns a new Shader for
        /// any name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            int i = ids.IndexOf(name);
            if (i < 0)
            {
                ids.Add(name);
                i = ids.Count - 1;
            }
            return i + 1;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            values = new Dictionary<int, object>(source.values);
            name = source.name;
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        /// <summary>
        /// Both overloads answer true for every name, whereas Unity answers according to the
        /// material's shader.
        /// </summary>
        public bool HasProperty(string name) => true;

        public bool HasProperty(int nameID) => true;

        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;

        public Color GetColor(string name) => values.TryGetValue(Shader.PropertyToID(name), out object v) && v is Color c ? c : Color.white;

        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;

        public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);

        public void SetInt(int nameID, int value) => values[nameID] = value;
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetColor(string name, Color value) => values[name] = value;

        public void SetFloat(string name, float value) => values[name] = value;

        public void Clear() => values.Clear();

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            foreach (var pair in other.values)
                values[pair.Key] = pair.Value;
        }
    }

    public class Renderer : Component
    {
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        private Material[] mats = Array.Empty<Material>();
        private readonly Dictionary<int, MaterialPropertyBlock> blocks = new Dictionary<int, MaterialPropertyBlock>();

        public bool enabled { get; set; } = true;

        public Material material
        {
            get => mats.Length > 0 ? mats[0] : null;
            set => mats = new[] { value };
        }

        public Material[] materials
        {
            get => mats.ToArray();
            set => mats = value?.ToArray() ?? Array.Empty<Material>();
        }

        /// <summary>
        /// Unity gives the world box of the rendered geometry; this stub ignores any mesh and gives
        /// a box centred on the transform, sized by its lossy scale.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.Scale(transform.lossyScale, Vector3.one));

        /// <summary>
        /// The block object itself is stored, so later changes to it show through, whereas Unity
        /// copies the block's values at the time of the call.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock block) => blocks[-1] = block;

        public void SetPropertyBlock(MaterialPropertyBlock block, int materialIndex) => blocks[materialIndex] = block;

        public int sortingOrder { get; set; }

        // Fills the block with what was last set for the material, or clears it.
        public void GetPropertyBlock(MaterialPropertyBlock block, int materialIndex)
        {
            block.Clear();
            if (blocks.TryGetValue(materialIndex, out MaterialPropertyBlock stored) && stored != block)
                block.CopyFrom(stored);
        }
    }

    public class LineRenderer : Renderer
    {
        private readonly List<Vector3> points = new List<Vector3>();

        public bool useWorldSpace { get; set; } = true;
        public float widthMultiplier { get; set; } = 1;
        public Color startColor { get; set; } = Color.white;
        public int positionCount
        {
            get => points.Count;
            set
            {
                while (points.Count > value)
                {
                    points.RemoveAt(points.Count - 1);
                }
                while (points.Count < value)
                {
                    points.Add(Vector3.zero);
                }
            }
        }

        public void SetPosition(int index, Vector3 position) => points[index] = position;

        public Vector3 GetPosition(int index) => points[index];

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < points.Count; i++)
            {
                points[i] = positions[i];
            }
        }

        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, points.Count);
            points.CopyTo(0, positions, 0, n);
            return n;
        }
    }

    public class Mesh : Object
    {
        private Vector3[] points = Array.Empty<Vector3>();

        public Bounds bounds { get; set; }

        public Vector3[] vertices
        {
            get => points.ToArray();
            set => points = value?.ToArray() ?? Array.Empty<Vector3>();
        }

        public void RecalculateNormals()
        {
        }

        public void RecalculateBounds()
        {
            if (points.Length == 0)
            {
                bounds = default;
                return;
            }
            var b = new Bounds(points[0], Vector3.zero);
            foreach (Vector3 p in points)
            {
                b.Encapsulate(p);
            }
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; } = new Mesh();
    }

    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D texture, byte[] data) => texture.LoadImage(data);
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly,
    }
}
