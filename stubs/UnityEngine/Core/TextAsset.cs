// Stand-in for UnityEngine.TextAsset (Unity engine): a text or binary file's contents.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] content;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            content = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(byte[] bytes)
        {
            content = bytes;
        }

        public string text => Encoding.UTF8.GetString(content);

        public override string ToString() => text;
    }
}
