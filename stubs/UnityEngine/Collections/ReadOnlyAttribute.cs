// Stand-in for Unity.Collections.ReadOnlyAttribute (Unity engine, Collections): tells the job
// system a job field is only read. There is no job system here; attribute only.
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }
}
