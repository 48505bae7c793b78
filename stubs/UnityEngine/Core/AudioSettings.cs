// Stand-in for UnityEngine.AudioSettings (Unity engine): the DSP clock, advanced by each frame's
// unscaled delta time, and the output sample rate.
namespace UnityEngine
{
    public static class AudioSettings
    {
        public static double dspTime { get; private set; }

        public static int outputSampleRate => 48000;

        internal static void Advance(float deltaTime)
        {
            dspTime += deltaTime;
        }

        internal static void Reset()
        {
            dspTime = 0;
        }
    }
}
