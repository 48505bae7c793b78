using System.Collections.Generic;
using System.Linq;
using MibeNo.Host;
using SettingsScreenSystem;
using SongConfigurationUIElements;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// Configuring a custom song, in the parts that can be built here. The configuration screen
    /// and the trimming screen cannot be opened: each draws the song's waveform with the
    /// "WaveformMat" material loaded from Resources, an art asset that is not part of this
    /// repository, so Open stops there. What is tested is the configuration section's tempo and
    /// offset entry, which works without a song's waveform, and the screens' song player, which
    /// plays the preview of the trimmed range. Both sit in the host's main scene, whose input
    /// manager and rhythm context they use.
    /// </summary>
    public class SongConfigurationTests : EngineTest
    {
        private readonly SceneBuilder scene = new SceneBuilder();
        private readonly Transform canvas;

        public SongConfigurationTests()
        {
            EngineLoop.Boot(typeof(GameManager).Assembly);
            scene.Build();
            RunFor(1f);
            canvas = new GameObject("Song configuration canvas", typeof(RectTransform), typeof(Canvas)).transform;
        }

        private static RectTransform Rect(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        private T Item<T>(Transform parent, string name) where T : Component
        {
            var item = Rect(parent, name).gameObject.AddComponent<T>();
            scene.Leaves(item);
            return item;
        }

        private SliderSetting Slider(Transform parent, string name)
        {
            var setting = Item<SliderSetting>(parent, name);
            Set(setting, "slider", setting.gameObject.AddComponent<Slider>());
            Set(setting, "pointerEvents", setting.gameObject.AddComponent<PointerEvents>());
            Set(setting, "settingsHighlightController", Item<SettingsHighlightController>(parent, name + " highlight"));
            return setting;
        }

        private TMP_InputField Field(Transform parent, string name)
        {
            var field = Rect(parent, name).gameObject.AddComponent<TMP_InputField>();
            field.textComponent = Rect(field.transform, "Text").gameObject.AddComponent<TextMeshProUGUI>();
            return field;
        }

        /// <summary>
        /// The configuration section as the screen holds it: the waveform close-up, the tempo and
        /// offset sliders and text fields, the detected values and the detect button.
        /// </summary>
        private ConfigurationSection Section()
        {
            RectTransform root = Rect(canvas, "Configuration section");
            root.gameObject.SetActive(false);
            var section = root.gameObject.AddComponent<ConfigurationSection>();

            var closeup = Item<WaveformCloseup>(root, "Waveform close-up");
            var area = Item<PlaybackArea>(closeup.transform, "Playback area");
            var input = area.gameObject.AddComponent<PlaybackAreaInputHandler>();
            Set(input, "playbackArea", area);
            Set(closeup, "waveformImage", Item<WaveformImage>(closeup.transform, "Waveform"));
            Set(closeup, "waveformBeatMarkers", Item<WaveformBeatMarkers>(closeup.transform, "Beat markers"));
            Set(closeup, "playbackArea", area);
            Set(closeup, "playbackAreaInputHandler", input);
            Set(closeup, "rhythmIndicatorOutline", Item<Image>(closeup.transform, "Outline"));
            Set(section, "waveformCloseup", closeup);

            Set(section, "bpmSliderSetting", Slider(root, "Tempo slider"));
            Set(section, "beatOffsetSliderSetting", Slider(root, "Offset slider"));
            Set(section, "bpmInputField", Field(root, "Tempo field"));
            Set(section, "beatOffsetInputField", Field(root, "Offset field"));
            var detect = Item<FloatingButton>(root, "Detect");
            Set(detect, "inputIcon", scene.InputIcon(detect.transform));
            Set(section, "autoDetectBtn", detect);
            scene.Leaves(section);
            root.gameObject.SetActive(true);
            return section;
        }

        /// <summary>
        /// The player types into a text field and leaves it.
        /// </summary>
        private static void Type(TMP_InputField field, string text)
        {
            field.OnSelect(null);
            field.text = text;
            field.OnSubmit(null);
        }

        [Theory]
        [InlineData("bpmInputField", "128.5", 128.5f, 0.25f, "128.50")]
        [InlineData("bpmInputField", "250", 200f, 0.25f, "200.00")]
        [InlineData("bpmInputField", "30", 60f, 0.25f, "60.00")]
        [InlineData("bpmInputField", "fast", 120f, 0.25f, "fast")]
        [InlineData("beatOffsetInputField", "0.75", 120f, 0.75f, "0.75")]
        [InlineData("beatOffsetInputField", "1.3", 120f, 1f, "1.00")]
        [InlineData("beatOffsetInputField", "-0.2", 120f, 0f, "0.00")]
        public void TypedTempoAndOffsetAreKeptWithinTheirRangesAndMoveTheirSliders(string field, string typed, float bpm, float offset, string shown)
        {
            ConfigurationSection section = Section();
            Type(Get<TMP_InputField>(section, "bpmInputField"), "120");
            Type(Get<TMP_InputField>(section, "beatOffsetInputField"), "0.25");
            var tempos = new List<float>();
            section.OnBpmChanged += tempos.Add;

            Type(Get<TMP_InputField>(section, field), typed);

            Assert.Equal((bpm, offset), (section.Bpm, section.NormalizedBeatOffset));
            Assert.Equal(shown, Get<TMP_InputField>(section, field).text);
            Assert.Equal(bpm, Get<Slider>(Get<SliderSetting>(section, "bpmSliderSetting"), "slider").value, 3);
            Assert.Equal(offset, Get<Slider>(Get<SliderSetting>(section, "beatOffsetSliderSetting"), "slider").value, 3);
            // An accepted tempo is announced (the screen refits the trim end to it); an offset or
            // unreadable text is not.
            Assert.Equal(field == "bpmInputField" && typed != "fast" ? new[] { bpm } : new float[0], tempos.Distinct());
        }

        [Fact]
        public void MovingTheTempoSliderSetsTheTempoAndItsText()
        {
            ConfigurationSection section = Section();
            var tempos = new List<float>();
            section.OnBpmChanged += tempos.Add;

            Get<Slider>(Get<SliderSetting>(section, "bpmSliderSetting"), "slider").value = 140f;

            Assert.Equal(140f, section.Bpm);
            Assert.Equal("140.00", Get<TMP_InputField>(section, "bpmInputField").text);
            Assert.Contains(140f, tempos);
        }

        /// <summary>
        /// As the trimming screen starts its preview: the range set to the trim, playing from the
        /// trim start. The player keeps the full clip on its audio source and hands the range to
        /// the trimming filter, and reports progress through the whole song from the DSP clock.
        /// </summary>
        [Fact]
        public void ThePreviewPlaysFromTheTrimStartAndLoopsTheTrimmedRange()
        {
            var source = new GameObject("Preview", typeof(AudioSource)).GetComponent<AudioSource>();
            var clip = AudioClip.Create("Song", 10 * 44100, 2, 44100, false);
            var player = new SongConfigurationUIElements.SongPlayer(source);
            player.SetClip(clip, null, 0f);
            player.SetPlayRangeStart(2f);
            player.SetPlayRangeEnd(6f);
            player.Play(2f / clip.length);
            int loops = 0;
            void Run(float seconds)
            {
                for (float t = 0; t < seconds; t += 1f / 60f)
                {
                    EngineLoop.RunFrame(1f / 60f);
                    loops += player.UpdateState().LoopedOver ? 1 : 0;
                }
            }

            Run(1f);
            Assert.True(source.isPlaying);
            Assert.Same(clip, source.clip);
            var filter = source.GetComponent<SongTrimAudioFilter>();
            Assert.Equal((2f, 6f), (Get<float>(filter, "rangeStart"), Get<float>(filter, "rangeEnd")));
            Assert.Equal(0.3f, player.GetSongProgress(), 2);

            // Past the trim end the preview is back at the trim start.
            Run(3.5f);
            Assert.Equal(1, loops);
            Assert.Equal(0.25f, player.GetSongProgress(), 2);

            player.Stop();
            float stopped = player.GetSongProgress();
            Run(1f);
            Assert.False(source.isPlaying);
            Assert.Equal(stopped, player.GetSongProgress());
        }
    }
}
