// Stand-in for UnityEngine's textures and sprites: every texture keeps its pixels as RGBA32 bytes in managed memory.
using Unity.Collections;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }

    public enum FilterMode { Bilinear = 1 }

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
            m_Pixels = new byte[width * height * 4];
        }

        public bool isReadable { get { return m_Readable; } }

        byte[] Cpu()
        {
            if (!m_Readable)
                throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
            return m_Pixels;
        }

        int Offset(int x, int y)
        {
            return (y * m_Width + x) * 4;
        }

        static Color32 Read(byte[] b, int i) { return new Color32(b[i], b[i + 1], b[i + 2], b[i + 3]); }

        static void Write(byte[] b, int i, Color32 c)
        {
            b[i] = c.r; b[i + 1] = c.g; b[i + 2] = c.b; b[i + 3] = c.a;
        }

        public void SetPixel(int x, int y, Color color) { Write(Cpu(), Offset(x, y), color); }

        public void SetPixels(Color[] colors)
        {
            byte[] b = Cpu();
            for (int i = 0; i < colors.Length; i++) Write(b, i * 4, colors[i]);
        }

        public Color32[] GetPixels32() { return ToColors32(Cpu()); }

        public void SetPixels32(Color32[] colors)
        {
            byte[] b = Cpu();
            for (int i = 0; i < colors.Length; i++) Write(b, i * 4, colors[i]);
        }

        Color32[] ToColors32(byte[] b)
        {
            var px = new Color32[m_Width * m_Height];
            for (int i = 0; i < px.Length; i++) px[i] = Read(b, i * 4);
            return px;
        }

        public void Apply() { Apply(true, false); }

        // There is no separate GPU memory here: giving up readability only closes the script-side access.
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            Cpu();
            if (makeNoLongerReadable) m_Readable = false;
        }

        // A view of the pixel bytes themselves: writes through it change the texture.
        public NativeArray<T> GetRawTextureData<T>() where T : struct { return new NativeArray<T>(Cpu()); }

        // Stand-in only: the uploaded pixels, readable or not (the host's screenshot).
        public Color32[] ReadGpuPixels() { return ToColors32(m_Pixels); }

        // Let the pixel memory go with the texture.
        protected internal override void OnEngineDestroy() { m_Pixels = new byte[0]; m_Width = m_Height = 0; }
    }

    public class Sprite : Object
    {
        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite();
        }
    }
}
