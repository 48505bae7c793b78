// Stand-in for UnityEngine.Material (Unity engine): holds its shader and the property values set on
// it, so that what the game writes it reads back. Nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        private Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader?.name ?? "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
            renderQueue = source.renderQueue;
        }

        public Shader shader { get; set; }

        /// <summary>
        /// Unlike the engine, this stub reads back the -1 default as -1; the engine's getter
        /// reports the shader's own queue until one is set.
        /// </summary>
        public int renderQueue { get; set; } = -1;

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public Vector2 mainTextureOffset
        {
            get => Get("_MainTex_ST_Offset", Vector2.zero);
            set => properties["_MainTex_ST_Offset"] = value;
        }

        public void SetColor(string name, Color value) => properties[name] = value;

        public Color GetColor(string name) => Get(name, Color.clear);

        public void SetFloat(string name, float value) => properties[name] = value;

        public float GetFloat(string name) => Get(name, 0f);

        public void SetInt(string name, int value) => properties[name] = (float)value;

        public void SetInt(int nameID, int value) => SetInt(Shader.NameOf(nameID), value);

        public void SetVector(string name, Vector4 value) => properties[name] = value;

        public void SetMatrix(string name, Matrix4x4 value) => properties[name] = value;

        public void SetTexture(string name, Texture value) => properties[name] = value;

        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.NameOf(nameID), value);

        public Texture GetTexture(string name) => Get<Texture>(name, null);

        public void SetBuffer(string name, GraphicsBuffer value) => properties[name] = value;

        private T Get<T>(string name, T fallback)
        {
            if (!properties.TryGetValue(name, out var value))
            {
                return fallback;
            }
            return value is Color c && typeof(T) == typeof(Vector4) ? (T)(object)(Vector4)c
                : value is Vector4 v && typeof(T) == typeof(Color) ? (T)(object)(Color)v
                : value is T typed ? typed : fallback;
        }

        internal override Object CloneAsset()
        {
            var copy = (Material)base.CloneAsset();
            copy.properties = properties.ToDictionary(p => p.Key, p => p.Value);
            return copy;
        }
    }
}
