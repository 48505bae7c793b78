// Stand-in for UnityEngine.Material (Unity engine): holds its shader and the property values set on
// it, so that what the game writes it reads back. Nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        private Dictionary<string, object> properties = new Dictionary<string, object>();
        private HashSet<string> keywords = new HashSet<string>();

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
            keywords = new HashSet<string>(source.keywords);
            renderQueue = source.renderQueue;
        }

        public Shader shader { get; set; }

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

        public bool HasProperty(string name) => properties.ContainsKey(name);

        public bool HasProperty(int nameID) => HasProperty(Shader.NameOf(nameID));

        public void SetColor(string name, Color value) => properties[name] = value;

        public void SetColor(int nameID, Color value) => SetColor(Shader.NameOf(nameID), value);

        public Color GetColor(string name) => Get(name, Color.clear);

        public Color GetColor(int nameID) => GetColor(Shader.NameOf(nameID));

        public void SetFloat(string name, float value) => properties[name] = value;

        public void SetFloat(int nameID, float value) => SetFloat(Shader.NameOf(nameID), value);

        public float GetFloat(string name) => Get(name, 0f);

        public float GetFloat(int nameID) => GetFloat(Shader.NameOf(nameID));

        public void SetInt(string name, int value) => properties[name] = (float)value;

        public void SetInt(int nameID, int value) => SetInt(Shader.NameOf(nameID), value);

        public int GetInt(string name) => (int)GetFloat(name);

        public void SetVector(string name, Vector4 value) => properties[name] = value;

        public void SetVector(int nameID, Vector4 value) => SetVector(Shader.NameOf(nameID), value);

        public Vector4 GetVector(string name) => Get(name, Vector4.zero);

        public Vector4 GetVector(int nameID) => GetVector(Shader.NameOf(nameID));

        public void SetMatrix(string name, Matrix4x4 value) => properties[name] = value;

        public void SetMatrix(int nameID, Matrix4x4 value) => SetMatrix(Shader.NameOf(nameID), value);

        public void SetTexture(string name, Texture value) => properties[name] = value;

        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.NameOf(nameID), value);

        public Texture GetTexture(string name) => Get<Texture>(name, null);

        public Texture GetTexture(int nameID) => GetTexture(Shader.NameOf(nameID));

        public void SetBuffer(string name, GraphicsBuffer value) => properties[name] = value;

        public void EnableKeyword(string keyword) => keywords.Add(keyword);

        public void DisableKeyword(string keyword) => keywords.Remove(keyword);

        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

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
            copy.keywords = new HashSet<string>(keywords);
            return copy;
        }
    }
}
