// Stand-in for the Unity engine: renderers, materials with named shader properties, textures
// that hold their pixels, and sprites. Nothing is drawn; every value set can be read back.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume, CustomProvided }
}

namespace UnityEngine
{
    public enum LineAlignment { View, TransformZ }
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Shader : Object
    {
        // The built-in shaders that the scripts look for, with their properties. The project's
        // own shader (BatikVR/WaxStroke) is not part of these scripts, so it is not found.
        private static readonly Dictionary<string, string[]> BuiltIn = new Dictionary<string, string[]>
        {
            ["Universal Render Pipeline/Lit"] = new[] { "_BaseMap", "_BaseColor", "_MainTex", "_Color" },
            ["Universal Render Pipeline/Unlit"] = new[] { "_BaseMap", "_BaseColor" },
            ["Sprites/Default"] = new[] { "_MainTex", "_Color" },
            ["Unlit/Color"] = new[] { "_Color" },
        };

        internal string[] properties;

        public static Shader Find(string name) =>
            BuiltIn.TryGetValue(name, out var props) ? new Shader { name = name, properties = props } : null;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; }

        public bool HasProperty(string name) => shader != null && System.Array.IndexOf(shader.properties, name) >= 0;

        public void SetColor(string name, Color value) => _values[name] = value;
        public void SetTexture(string name, Texture value) => _values[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetTextureScale(string name, Vector2 value) => _values[name + "_ST.scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST.scale", Vector2.one);
        public void SetTextureOffset(string name, Vector2 value) => _values[name + "_ST.offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST.offset", Vector2.zero);

        private T Get<T>(string key, T fallback) => _values.TryGetValue(key, out var v) ? (T)v : fallback;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        /// <summary>
        /// Format and mipChain are ignored and no mip levels are kept; Unity uses both to lay out
        /// the texture.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        /// <summary>Rows bottom-up, left to right.</summary>
        public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();
        /// <summary>
        /// Does nothing here; in Unity, Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// Rect, pivot and pixelsPerUnit are ignored here; Unity builds the sprite's area and size
        /// from them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, name = texture.name };
    }

    public class Renderer : Component
    {
        /// <summary>
        /// A plain property in this stub; Unity's getter instantiates a copy of the shared material
        /// on first access, so the object read back can differ from the one set.
        /// </summary>
        public Material material { get; set; }
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get => _positions.Length;
            set => System.Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];

        public bool useWorldSpace { get; set; } = true;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
    }
}
