// Stand-in for Unity.Profiling.ProfilerMarker (Unity engine): a named span for the profiler. The
// profiler is absent, so a marker only keeps its category and name.
namespace Unity.Profiling
{
    public readonly struct ProfilerMarker
    {
        public ProfilerMarker(ProfilerCategory category, string name)
        {
            Category = category;
            Name = name;
        }

        public ProfilerCategory Category { get; }

        public string Name { get; }
    }
}
