// Stand-in for UnityEngine's Material and Shader: holders of shader name and property values.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A shader known only by name; there is no asset pipeline, so any name is found.</summary>
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        /// <summary>Returns the shader with that name, made on first request.</summary>
        public static Shader Find(string name)
        {
            if (!s_shaders.TryGetValue(name, out Shader shader))
            {
                shader = new Shader { name = name };
                s_shaders[name] = shader;
            }
            return shader;
        }
    }

    /// <summary>Holds a shader and the property values set on it; a property exists once it has been set.</summary>
    public class Material : Object
    {
        const string ColorProperty = "_Color";
        const string MainTextureProperty = "_MainTex";

        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        readonly HashSet<string> _keywords = new HashSet<string>();
        readonly Dictionary<string, string> _tags = new Dictionary<string, string>();

        /// <summary>The renderer this material was made for as its own instance, if any.</summary>
        internal Renderer owner;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            _colors = new Dictionary<string, Color>(source._colors);
            _floats = new Dictionary<string, float>(source._floats);
            _textures = new Dictionary<string, Texture>(source._textures);
            _keywords = new HashSet<string>(source._keywords);
            _tags = new Dictionary<string, string>(source._tags);
        }

        public Shader shader { get; set; }

        public int renderQueue { get; set; } = 2000;

        /// <summary>The "_Color" property; white until set.</summary>
        public Color color
        {
            get => GetColor(ColorProperty);
            set => SetColor(ColorProperty, value);
        }

        /// <summary>The "_MainTex" property.</summary>
        public Texture mainTexture
        {
            get => GetTexture(MainTextureProperty);
            set => SetTexture(MainTextureProperty, value);
        }

        public bool HasProperty(string name) =>
            _colors.ContainsKey(name) || _floats.ContainsKey(name) || _textures.ContainsKey(name);

        public void SetColor(string name, Color value) => _colors[name] = value;

        public Color GetColor(string name) => _colors.TryGetValue(name, out Color c) ? c : Color.white;

        public void SetFloat(string name, float value) => _floats[name] = value;

        public void SetTexture(string name, Texture value) => _textures[name] = value;

        public Texture GetTexture(string name) => _textures.TryGetValue(name, out Texture t) ? t : null;

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);

        public void SetOverrideTag(string tag, string value) => _tags[tag] = value;
    }
}
