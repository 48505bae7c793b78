// Stand-in for UnityEngine.Resources (Unity engine): loads what the game ships under its Resources
// folder (copied beside the assembly): a ScriptableObject from "<path>.json", written as the
// engine's JsonUtility writes it (an asset it references is named by its Resources path), a
// Material from "<path>.json" naming its shader ({"shader": "<name>"}, the plainest material), and
// a TextAsset from "<path>.txt", "<path>.json" or "<path>.bytes". A path with no such file loads
// nothing, as in the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<(string, Type), Object> Loaded = new Dictionary<(string, Type), Object>();

        private static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (Loaded.TryGetValue((path, systemTypeInstance), out var cached) && cached != null)
            {
                return cached;
            }
            var asset = Read(path, systemTypeInstance);
            if (asset != null)
            {
                asset.name = Path.GetFileName(path);
                Loaded[(path, systemTypeInstance)] = asset;
            }
            return asset;
        }

        private static Object Read(string path, Type type)
        {
            var extensions = typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Material) ? new[] { ".json" } : type == typeof(TextAsset) ? new[] { ".txt", ".json", ".bytes" } : new string[0];
            var file = extensions.Select(e => Path.Combine(Root, path + e)).FirstOrDefault(File.Exists);
            if (file == null)
            {
                return null;
            }
            if (type == typeof(TextAsset))
            {
                return new TextAsset(File.ReadAllBytes(file));
            }
            if (type == typeof(Material))
            {
                return new Material(Shader.Find((string)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file))["shader"]));
            }
            var asset = ScriptableObject.CreateInstance(type);
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
            return asset;
        }
    }
}
