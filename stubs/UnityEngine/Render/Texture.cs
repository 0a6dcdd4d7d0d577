// Stand-in for UnityEngine's Texture, Texture2D, RenderTexture and Sprite: size and pixel holders.
namespace UnityEngine
{
    /// <summary>Pixel layouts a Texture2D can be created with.</summary>
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    /// <summary>Pixel layouts a RenderTexture can be created with.</summary>
    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    /// <summary>Texture sampling filter.</summary>
    public enum FilterMode
    {
        Bilinear = 1
    }

    /// <summary>Texture coordinate wrapping.</summary>
    public enum TextureWrapMode
    {
        Clamp = 1
    }

    /// <summary>Base of all textures: a size and sampling settings.</summary>
    public class Texture : Object
    {
        public int width { get; protected set; }

        public int height { get; protected set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>A texture whose pixels are kept in memory.</summary>
    public class Texture2D : Texture
    {
        readonly Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;

        public Color GetPixel(int x, int y) => _pixels[y * width + x];

        /// <summary>Nothing to upload; the pixels stay as set.</summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }
    }

    /// <summary>A texture a camera can render into; only its size is kept.</summary>
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Nothing to allocate; always succeeds.</summary>
        public bool Create() => true;

        public void Release()
        {
        }
    }

    /// <summary>A rectangle of a texture used as a 2D image.</summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect };
    }
}
