using System;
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
    /// Configuring a custom song on the configuration screen of the level select's music selection
    /// in the host's main scene: adding and applying a song, its tempo and offset section, and the
    /// song player that the configuration and trimming screens preview the trimmed range with.
    /// </summary>
    public class SongConfigurationTests : EngineTest
    {
        public SongConfigurationTests()
        {
            EngineLoop.Boot(typeof(GameManager).Assembly);
            new SceneBuilder().Build();
            RunFor(1f);
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("MIBENO_FILE_DIALOG_PATH", null);
            base.Dispose();
        }

        /// <summary>
        /// The player picks Play, the chapter, the level select's custom music (C), then the list's
        /// last row, "add new song", whose file dialog hands back a 10 s click track at 128 BPM: the
        /// song is added and its configuration opens.
        /// </summary>
        private ConfigurationSection Section()
        {
            Environment.SetEnvironmentVariable("MIBENO_FILE_DIALOG_PATH", WriteWav("clicks.wav", 10f, Clicks(128f)));
            RunFor(5f);
            foreach (string control in new[] { "downArrow", "downArrow", "enter", "enter", "c", "downArrow", "enter" })
            {
                Press("<Keyboard>/" + control, 0.5f);
            }
            return UnityEngine.Object.FindObjectOfType<ConfigurationSection>();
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

        [Fact]
        public void AnAddedSongIsConfiguredFromItsDetectedTempoAndKeepsWhatIsApplied()
        {
            ConfigurationSection section = Section();
            var screen = UnityEngine.Object.FindObjectOfType<SongConfigurationScreen>();
            Assert.True(Get<bool?>(screen, "shown"));
            Assert.Equal(128f, section.Bpm, 0.5f);
            Assert.Equal("clicks.wav", Get<TextMeshProUGUI>(screen, "songNameTextField").text);

            // A typed tempo, applied (X), then the music selection left (Escape).
            Type(Get<TMP_InputField>(section, "bpmInputField"), "130");
            Press("<Keyboard>/x", 0.5f);
            Assert.False(Get<bool?>(screen, "shown"));
            Press("<Keyboard>/escape", 0.5f);

            ValvaZa.CustomSongs.CustomSongData song = GameManager.Instance.CustomSongsManager.Songs.Single();
            Assert.Equal(("clicks.wav", 130f), (song.Name, song.BPM));
            // The trim end of the 10 s song is refitted to whole beats of the applied tempo.
            Assert.Equal(21f, song.TrimEnd * 130f / 60f, 2);
            Assert.Contains("clicks.wav", PlayerPrefs.GetString("RegisteredCustomSongs"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheTrimmingScreensEndHandleMovesWhileItsKeyIsHeld()
        {
            Section();
            Press("<Keyboard>/c", 0.5f);
            var trimming = UnityEngine.Object.FindObjectOfType<SongTrimmingScreen>();
            float end = Get<float>(trimming, "trimEnd");

            // Comma, the handle's left key, held for a second.
            UnityEngine.InputSystem.InputSystem.FeedInput("<Keyboard>/comma", 1f);
            RunFor(1f);
            UnityEngine.InputSystem.InputSystem.FeedInput("<Keyboard>/comma", 0f);

            Assert.InRange(Get<float>(trimming, "trimEnd"), 7f, end - 1f);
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
            var clip = AudioClip.Create("Song", 10 * Frequency, 2, Frequency, false);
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
