// Stand-in for UnityEngine.Audio.AudioMixer, AudioMixerGroup and AudioMixerSnapshot (Unity engine):
// a mixer keeps the values set on its exposed parameters. The mixer assets are not here, so a
// mixer has the one group every mixer has ("Master") and holds no snapshot data: FindSnapshot hands
// out a snapshot of the asked name, and moving to it changes no value.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : ScriptableObject
    {
        private readonly Dictionary<string, float> exposedParameters = new Dictionary<string, float>();
        private readonly Dictionary<string, AudioMixerSnapshot> snapshots = new Dictionary<string, AudioMixerSnapshot>();
        private AudioMixerGroup[] groups;

        // True: a parameter set here is exposed from then on, and GetFloat answers it.
        public bool SetFloat(string name, float value)
        {
            exposedParameters[name] = value;
            return true;
        }

        // False, with 0, for a parameter that was never set.
        public bool GetFloat(string name, out float value)
        {
            return exposedParameters.TryGetValue(name, out value);
        }

        // The groups whose path ("Master", as the mixer has no other group here) contains subPath.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            groups ??= new[] { new AudioMixerGroup(this, "Master") };
            return groups.Where(g => string.IsNullOrEmpty(subPath) || g.name.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (!snapshots.TryGetValue(name, out var snapshot))
            {
                snapshot = new AudioMixerSnapshot(name);
                snapshots[name] = snapshot;
            }
            return snapshot;
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup(AudioMixer mixer, string name)
        {
            audioMixer = mixer;
            this.name = name;
        }

        public AudioMixer audioMixer { get; }
    }

    public class AudioMixerSnapshot : Object
    {
        internal AudioMixerSnapshot(string name)
        {
            this.name = name;
        }

        // The snapshot holds no parameter values here, so the transition changes nothing.
        public void TransitionTo(float timeToReach)
        {
        }
    }
}
