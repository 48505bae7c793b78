/*
 * Describes a sound as an asset: a clip drawn from a set without repeating the previous one,
 * volume and pitch drawn from ranges, nested effects that always play with it, and a pool from
 * which one effect is picked per play. One path applies the clip to a caller's AudioSource. The
 * other starts one-shots through AudioUtils and returns a PlayData tree that mirrors the nested
 * effects. Each PlayData gathers the audio contexts of itself and all its descendants, counts
 * their finish events, and raises OnFinished and destroys its GameObject once all have finished.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.Audio;
using Utility;

namespace MibeNo.Audio
{
    [CreateAssetMenu(menuName = "Audio/SoundEffect")]
    public class SoundEffect : ScriptableObject
    {
        [SerializeField]
        private AudioMixerGroup mixerGroup;
        /// <summary>
        /// Both ranges default to exactly 1, so the draw stays fixed until the asset widens them.
        /// </summary>
        [MinMaxRange(0, 2)]
        [SerializeField]
        private RangedFloat volume = new RangedFloat { minValue = 1, maxValue = 1 };
        [MinMaxRange(0, 4)]
        [SerializeField]
        private RangedFloat pitch = new RangedFloat { minValue = 1, maxValue = 1 };
        [SerializeField]
        private bool looped;
        [SerializeField]
        private float startTime;
        [SerializeField]
        private AudioClip[] possibleClips;
        [SerializeField]
        private SoundEffect[] additionalSoundEffects;
        [SerializeField]
        private SoundEffect[] randomSoundEffectsPool;

        [Header("Debug")]
        [SerializeField]
        private bool printPlayedClip;

        /// <summary>
        /// The next draw with two or more clips excludes this clip; with clips A and B, plays
        /// alternate A, B, A.
        /// </summary>
        private AudioClip lastPlayedClip;
        /// <summary>
        /// This does the same for randomSoundEffectsPool: when it holds more than one entry, two
        /// plays in a row never pick the same entry.
        /// </summary>
        private SoundEffect lastPlayedRandomSoundEffect;

        /// <summary>
        /// Nested effects play alongside, each as a one-shot of its own, since a source plays one clip
        /// at a time. This effect's own clip, volume, pitch and group are applied to the source.
        /// </summary>
        public void Play(AudioSource audioSource)
        {
            foreach (SoundEffect soundEffect in additionalSoundEffects)
            {
                // Nested effects start here as one-shots with their own group and ranges, unscaled
                // by this effect's draws, unlike in the scaling overload.
                soundEffect.Play();
            }

            if (possibleClips.Count() > 0)
            {
                AudioClip clip = DrawRandomClip();

                audioSource.clip = clip;
                audioSource.volume = RandomFromRange(volume);
                audioSource.pitch = RandomFromRange(pitch);
                audioSource.outputAudioMixerGroup = mixerGroup;

                audioSource.Play();

                if (printPlayedClip)
                {
                    Debug.Log($"AudioClip played: {clip}", this);
                }
            }
        }

        public PlayData Play()
        {
            // 128 is Unity's default AudioSource priority. Passing this effect's own group routes
            // nested effects into it rather than into their own groups.
            return Play(volumeScale: 1, pitchScale: 1, priority: 128, audioMixerGroup: mixerGroup);
        }

        public PlayData PlayScheduled(double scheduledTime)
        {
            // The overload schedules only when scheduledTime is positive, so 0 or less plays
            // immediately.
            return Play(volumeScale: 1, pitchScale: 1, priority: 128, audioMixerGroup: mixerGroup, scheduledTime: scheduledTime);
        }

        public PlayData Play(float volumeScale, float pitchScale, int priority, AudioMixerGroup audioMixerGroup = null, double scheduledTime = 0d)
        {
            // These drawn values are passed to nested effects as their scales, so they compound: a
            // parent draw of 0.8 and a child draw of 0.5 give the child 0.4.
            float volume = RandomFromRange(this.volume) * volumeScale;
            float pitch = RandomFromRange(this.pitch) * pitchScale;

            List<PlayData> playDatas = new List<PlayData>();
            foreach (SoundEffect soundEffect in additionalSoundEffects)
            {
                var nestedPlayData = soundEffect.Play(volume, pitch, priority, audioMixerGroup, scheduledTime);
                playDatas.Add(nestedPlayData);
            }

            if (randomSoundEffectsPool.Length > 0)
            {
                // A pool with a single entry plays that entry every time.
                SoundEffect randomSoundEffect = randomSoundEffectsPool.Length > 1 ? RandomUtility.RandomElement(randomSoundEffectsPool.Except(lastPlayedRandomSoundEffect)) : randomSoundEffectsPool[0];
                playDatas.Add(randomSoundEffect.Play(volume, pitch, priority, audioMixerGroup, scheduledTime));
                lastPlayedRandomSoundEffect = randomSoundEffect;
            }

            AudioOneShotContext audioOneShotContext = null;
            if (possibleClips.Count() > 0)
            {
                AudioClip clip = DrawRandomClip();

                // A null group falls back to this effect's own mixer group, so nested effects keep
                // their own routing only when the caller passed null.
                if (audioMixerGroup == null)
                {
                    audioMixerGroup = mixerGroup;
                }

                if (scheduledTime > 0)
                {
                    audioOneShotContext = AudioUtils.PlayOneShotScheduled(clip, volume, pitch, audioMixerGroup, priority, scheduledTime, looped, startTime);
                }
                else
                {
                    audioOneShotContext = AudioUtils.PlayOneShot(clip, volume, pitch, audioMixerGroup, priority, looped, startTime);
                }

                if (printPlayedClip)
                {
                    Debug.Log($"AudioClip played: {clip}", this);
                }
            }

            // A PlayData is created even when no clip played, so callers always get a handle; if
            // the tree holds no audio at all, it finishes on its first Update.
            PlayData playData = new GameObject("PlayData - " + name).AddComponent<PlayData>();
            playData.hideFlags = HideFlags.DontSave;
            playData.Init(audioOneShotContext, playDatas);

            return playData;
        }

        private AudioClip DrawRandomClip()
        {
            if (possibleClips.Length == 1)
            {
                return possibleClips[0];
            }

            AudioClip clip = RandomUtility.RandomElement(possibleClips.Where(x => x != lastPlayedClip));
            lastPlayedClip = clip;

            return clip;
        }

        private float RandomFromRange(RangedFloat rangedFloat)
        {
            return UnityEngine.Random.Range(rangedFloat.minValue, rangedFloat.maxValue);
        }

        [ExecuteAlways]
        public class PlayData : MonoBehaviour
        {
            public AudioSource AudioSource => AudioOneShotContext?.AudioSource;
            public AudioOneShotContext AudioOneShotContext { get; private set; }
            public IReadOnlyList<PlayData> ChildPlayDatas { get; private set; }
            public bool Finished { get; private set; }
            public event System.Action OnFinished;

            /// <summary>
            /// Increases once per finished context anywhere in the tree and is compared with
            /// AllAudioContexts.Length every frame.
            /// </summary>
            private int finishedAudiosCount;
            public AudioOneShotContext[] AllAudioContexts { get; private set; }

            public void Init(AudioOneShotContext audioOneShotContext, List<PlayData> childPlayDatas)
            {
                AudioOneShotContext = audioOneShotContext;
                // Child PlayDatas must already be initialized, because FindAllAudioContexts reads
                // their AllAudioContexts. Play ensures this, since each nested effect completes
                // its own Play, including Init, before the parent creates its PlayData.
                ChildPlayDatas = new List<PlayData>(childPlayDatas);
                AllAudioContexts = FindAllAudioContexts();

                // The parent subscribes to every descendant context directly, so its completion
                // does not depend on child PlayData objects, which may destroy themselves first.
                System.Array.ForEach(AllAudioContexts, x => x.OnFinished += () => finishedAudiosCount++);
            }

            public void Update()
            {
                // Example: a root clip plus two nested one-shots give three contexts; the third
                // finish event brings the count to 3 and ends this PlayData.
                if (finishedAudiosCount == AllAudioContexts.Length)
                {
                    Finished = true;
                    OnFinished?.Invoke();

                    if (Application.isPlaying)
                    {
                        Destroy(gameObject);
                    }
                    else
                    {
                        DestroyImmediate(gameObject);
                    }
                }
            }

            public AudioSource[] GetAllAudioSources()
            {
                return GetAllAudioContexts().Select(x => x.AudioSource).ToArray();
            }

            public AudioOneShotContext[] GetAllAudioContexts()
            {
                return AllAudioContexts;
            }

            private AudioOneShotContext[] FindAllAudioContexts()
            {
                IEnumerable<AudioOneShotContext> audioOneShotContexts = Enumerable.Empty<AudioOneShotContext>();
                if (AudioOneShotContext != null)
                {
                    audioOneShotContexts = audioOneShotContexts.Append(AudioOneShotContext);
                }

                // This node's own context comes first, then each child's contexts depth-first, in
                // the order the nested effects were played.
                audioOneShotContexts = audioOneShotContexts.Concat(ChildPlayDatas.SelectMany(x => x.GetAllAudioContexts()));

                return audioOneShotContexts.ToArray();
            }

            public void Pause()
            {
                // Pause, Unpause and Stop all act on the whole tree, descendants included.
                foreach (var audioOneShotContext in GetAllAudioContexts())
                {
                    audioOneShotContext.Pause();
                }
            }

            public void Unpause()
            {
                foreach (var audioOneShotContext in GetAllAudioContexts())
                {
                    audioOneShotContext.Unpause();
                }
            }

            public void Stop()
            {
                foreach (var audioOneShotContext in GetAllAudioContexts())
                {
                    audioOneShotContext.Stop();
                }
            }
        }

    }
}
