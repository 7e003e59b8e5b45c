// Stand-in for UnityEngine's textures and sprites: every texture keeps its pixels as RGBA32 bytes in managed memory.
using System;
using Unity.Collections;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63
    }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        // Whatever the format asked for, the stand-in stores four bytes a pixel, rows bottom up.
        byte[] m_Pixels;
        bool m_Readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = width;
            m_Height = height;
            format = textureFormat;
            m_Pixels = new byte[width * height * 4];
        }

        public TextureFormat format { get; private set; }
        public bool isReadable { get { return m_Readable; } }

        byte[] Cpu()
        {
            if (!m_Readable)
                throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
            return m_Pixels;
        }

        // Out-of-range coordinates follow the wrap mode, as the engine's pixel access does.
        int Offset(int x, int y)
        {
            return (Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)) * 4;
        }

        int Wrap(int v, int n)
        {
            if (v >= 0 && v < n) return v;
            if (wrapMode == TextureWrapMode.Clamp) return v < 0 ? 0 : n - 1;
            int m = ((v % n) + n) % n;
            if (wrapMode == TextureWrapMode.Repeat) return m;
            // Mirror flips on every odd repeat; MirrorOnce mirrors once and then clamps.
            if (wrapMode == TextureWrapMode.MirrorOnce) return Math.Min(v < 0 ? -v - 1 : v, n - 1);
            int k = (v < 0 ? -v - 1 : v) / n;
            return k % 2 == 0 ? (v < 0 ? n - 1 - m : m) : (v < 0 ? m : n - 1 - m);
        }

        static Color32 Read(byte[] b, int i) { return new Color32(b[i], b[i + 1], b[i + 2], b[i + 3]); }

        static void Write(byte[] b, int i, Color32 c)
        {
            b[i] = c.r; b[i + 1] = c.g; b[i + 2] = c.b; b[i + 3] = c.a;
        }

        public void SetPixel(int x, int y, Color color) { Write(Cpu(), Offset(x, y), color); }
        public Color GetPixel(int x, int y) { return Read(Cpu(), Offset(x, y)); }

        public Color[] GetPixels()
        {
            byte[] b = Cpu();
            var px = new Color[m_Width * m_Height];
            for (int i = 0; i < px.Length; i++) px[i] = Read(b, i * 4);
            return px;
        }

        public void SetPixels(Color[] colors)
        {
            byte[] b = Cpu();
            Count(colors.Length);
            for (int i = 0; i < colors.Length; i++) Write(b, i * 4, colors[i]);
        }

        public Color32[] GetPixels32() { return ToColors32(Cpu()); }

        public void SetPixels32(Color32[] colors)
        {
            byte[] b = Cpu();
            Count(colors.Length);
            for (int i = 0; i < colors.Length; i++) Write(b, i * 4, colors[i]);
        }

        void Count(int n)
        {
            if (n != m_Width * m_Height) throw new ArgumentException("SetPixels called with invalid number of pixels in the array");
        }

        Color32[] ToColors32(byte[] b)
        {
            var px = new Color32[m_Width * m_Height];
            for (int i = 0; i < px.Length; i++) px[i] = Read(b, i * 4);
            return px;
        }

        public void Apply() { Apply(true, false); }
        public void Apply(bool updateMipmaps) { Apply(updateMipmaps, false); }

        // There is no separate GPU memory here: giving up readability only closes the script-side access.
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            Cpu();
            if (makeNoLongerReadable) m_Readable = false;
        }

        // A view of the pixel bytes themselves: writes through it change the texture.
        public NativeArray<T> GetRawTextureData<T>() where T : struct { return new NativeArray<T>(Cpu()); }

        public void LoadRawTextureData(byte[] data)
        {
            byte[] b = Cpu();
            if (data.Length < b.Length) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            Buffer.BlockCopy(data, 0, b, 0, b.Length);
        }

        // Stand-in only: the uploaded pixels, readable or not (the host's screenshot).
        public Color32[] ReadGpuPixels() { return ToColors32(m_Pixels); }

        protected internal override void OnEngineClone(Object source) { m_Pixels = (byte[])m_Pixels.Clone(); }

        // Let the pixel memory go with the texture.
        protected internal override void OnEngineDestroy() { m_Pixels = new byte[0]; m_Width = m_Height = 0; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
        }

        public int depth { get; set; }
    }

    public class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        // In pixels from the rect's corner, as the engine reports it.
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) throw new ArgumentNullException("texture");
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit
            };
        }
    }
}
