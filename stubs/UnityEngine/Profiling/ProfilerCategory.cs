// Stand-in for Unity.Profiling.ProfilerCategory (Unity engine): the profiler category a marker is
// filed under. The profiler is absent; the category only carries its name.
namespace Unity.Profiling
{
    public readonly struct ProfilerCategory
    {
        public ProfilerCategory(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static ProfilerCategory Scripts => new ProfilerCategory("Scripts");
    }
}
