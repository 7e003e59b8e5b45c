// Stand-in for UnityEngine's Material and Shader: named properties kept in dictionaries, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();

        Shader() { }

        // Any name is found; the same name gives the same shader.
        public static Shader Find(string name)
        {
            // Unity's Shader.Find returns null for a name it has no shader for; this stub never
            // does.
            Shader s;
            if (!s_Found.TryGetValue(name, out s) || s == null)
            {
                s = new Shader { name = name, hideFlags = HideFlags.DontUnloadUnusedAsset };
                s_Found[name] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

        /// <summary>
        /// The shader argument is not kept, whereas a Unity material holds the shader it was made
        /// from.
        /// </summary>
        public Material(Shader shader)
        {
            mainTextureScale = new Vector2(1f, 1f);
            m_Colors["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            name = source.name;
            Take(source);
        }

        void Take(Material source)
        {
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureScale { get; set; }
        public Vector2 mainTextureOffset { get; set; }

        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; return m_Textures.TryGetValue(name, out t) ? t : null; }
        public void SetColor(string name, Color value) { m_Colors[name] = value; }
        public Color GetColor(string name) { Color c; return m_Colors.TryGetValue(name, out c) ? c : Color.clear; }
    }
}
