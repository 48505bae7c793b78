// Stand-in for UnityEngine.Shader (Unity engine): a named shader and the property name to ID table.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        private static readonly List<string> Names = new List<string>();

        private Shader(string name)
        {
            this.name = name;
        }

        // No shaders are compiled here; every name finds a shader object that only holds its name.
        public static Shader Find(string name) => new Shader(name);

        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out var id))
            {
                id = Names.Count;
                Names.Add(name);
                Ids[name] = id;
            }
            return id;
        }

        internal static string NameOf(int id) => Names[id];
    }
}
