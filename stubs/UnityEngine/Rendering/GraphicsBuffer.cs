// Stand-in for UnityEngine.GraphicsBuffer (Unity engine): a GPU buffer; here it keeps a copy of
// the data set into it, and Dispose releases it.
using System;

namespace UnityEngine
{
    public sealed class GraphicsBuffer : IDisposable
    {
        [Flags]
        public enum Target
        {
            Structured = 16
        }

        private Array data;

        public GraphicsBuffer(Target target, int count, int stride)
        {
            this.target = target;
            this.count = count;
            this.stride = stride;
        }

        public Target target { get; }

        public int count { get; }

        public int stride { get; }

        public void SetData(Array data)
        {
            this.data = data == null ? null : (Array)data.Clone();
        }

        public void Dispose()
        {
            data = null;
        }
    }
}
