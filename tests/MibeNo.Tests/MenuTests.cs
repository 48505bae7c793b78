using System.Collections.Generic;
using System.Linq;
using MibeNo.Audio;
using MibeNo.Host;
using MibeNo.UI.Animations;
using SettingsScreenSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// The title menu's keyboard navigation (MenuNavigation over MenuButtons under a
    /// MenuButtonsController, opened as TitleScreen opens it) and a settings volume row.
    /// </summary>
    public class MenuTests : EngineTest
    {
        private readonly List<string> clicks = new List<string>();

        /// <summary>
        /// The title screen's buttons under their controller and navigation, opened as
        /// TitleScreen.Open does with the menu's dispatcher (set up as MainMenu does).
        /// </summary>
        private MenuButton[] OpenTitleMenu(bool loop, int hiddenSlot = -1)
        {
            InputManager input = InputTests.StartGameInput();
            var root = new GameObject("Title screen", typeof(RectTransform));
            root.SetActive(false);
            MenuButton[] buttons = { AddButton(root, "Play"), AddButton(root, "Continue"), AddButton(root, "Settings") };
            var controller = root.AddComponent<MenuButtonsController>();
            var navigation = root.AddComponent<MenuNavigation>();
            Set(navigation, "loop", loop);
            root.SetActive(true);
            EngineLoop.RunFrame(1f / 60f);

            var dispatcher = new InputsDispatcher();
            input.ConfigureInputsDispatcher(dispatcher);
            var screen = new object();
            navigation.InitInputs(dispatcher, screen);
            controller.Restart();
            if (hiddenSlot >= 0)
            {
                buttons[hiddenSlot].gameObject.SetActive(false);
            }
            controller.EnterScreen();
            navigation.Unpause();
            dispatcher.StartContext(screen);
            navigation.Enable();
            return buttons;
        }

        private MenuButton AddButton(GameObject parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform);
            var image = new GameObject("Image", typeof(RectTransform));
            image.transform.SetParent(go.transform);
            image.AddComponent<PointerEvents>();

            var button = go.AddComponent<MenuButton>();
            Set(button, "targetImage", image.AddComponent<Image>());
            Set(button, "exitScreenAnim", Set(go.AddComponent<EntryAnimation>(), "target", go.transform));
            Set(button, "exitScreenSelectedAnim", Set(go.AddComponent<EntryAnimation>(), "target", go.transform));
            Set(button, "hoverSound", ScriptableObject.CreateInstance<SoundEffect>());
            Set(button, "clickSound", ScriptableObject.CreateInstance<SoundEffect>());
            button.OnClick += () => clicks.Add(name);
            return button;
        }

        /// <summary>
        /// The button shown as hovered or selected: the one slid out by its hover offset.
        /// </summary>
        private static string SlidOut(MenuButton[] buttons)
        {
            RunFor(0.5f);
            return buttons.SingleOrDefault(b => Get<Image>(b, "targetImage").rectTransform.anchoredPosition.x < -50f)?.name;
        }

        [Fact]
        public void ArrowsMoveTheHoverOverTheButtonsAndEnterClicksTheHoveredOne()
        {
            MenuButton[] buttons = OpenTitleMenu(loop: false);

            InputTests.Tap("<Keyboard>/enter");
            Assert.Empty(clicks);
            Assert.Null(SlidOut(buttons));

            InputTests.Tap("<Keyboard>/downArrow");
            Assert.Equal("Play", SlidOut(buttons));
            InputTests.Tap("<Keyboard>/downArrow");
            InputTests.Tap("<Keyboard>/downArrow");
            Assert.Equal("Settings", SlidOut(buttons));
            InputTests.Tap("<Keyboard>/upArrow");
            Assert.Equal("Continue", SlidOut(buttons));

            InputTests.Tap("<Keyboard>/enter");
            Assert.Equal(new[] { "Continue" }, clicks);
            Assert.Equal("Continue", SlidOut(buttons));
        }

        [Theory]
        [InlineData(false, "Settings")]
        [InlineData(true, "Play")]
        public void HiddenButtonIsSkippedAndMovingPastTheEndWrapsOnlyWhenLooping(bool loop, string clicked)
        {
            OpenTitleMenu(loop, hiddenSlot: 1);

            InputTests.Tap("<Keyboard>/downArrow");
            InputTests.Tap("<Keyboard>/downArrow");
            InputTests.Tap("<Keyboard>/enter");
            Assert.Equal(new[] { "Settings" }, clicks);

            InputTests.Tap("<Keyboard>/downArrow");
            InputTests.Tap("<Keyboard>/enter");
            Assert.Equal(new[] { "Settings", clicked }, clicks);
        }

        /// <summary>
        /// The main menu's settings in the host's scene: Calibrate opens the calibration room,
        /// whose own latency settings the arrows change, and Discard (Back) leaves the player's as
        /// they were. The Calibrate button is pressed with its key (F1).
        /// </summary>
        [Fact]
        public void CalibrationRunsInItsOwnRoomAndDiscardKeepsThePlayersOffset()
        {
            OpenSettings();
            Press("<Keyboard>/f1", 1f);
            GameManager game = GameManager.Instance;
            LatencySettings players = game.RhythmContext.LatencySettings;
            LatencySettings room = game.RhythmCalibrationRoom.RhythmContext.LatencySettings;
            GameObject backgrounds = Object.FindObjectOfType<GameplayBackgrounds.BackgroundController>(true).gameObject;
            Assert.True(game.RhythmCalibrationRoom.gameObject.activeInHierarchy);
            Assert.False(backgrounds.activeSelf);

            Press("<Keyboard>/downArrow");
            Press("<Keyboard>/rightArrow");
            Assert.NotEqual(players.TimedEventsOffset, room.TimedEventsOffset);
            Press("<Keyboard>/escape", 1f);
            Assert.Equal(0f, players.TimedEventsOffset);
            Assert.False(game.RhythmCalibrationRoom.gameObject.activeInHierarchy);
            Assert.True(backgrounds.activeSelf);
            Assert.Empty(Errors);
        }

        /// <summary>
        /// A settings volume row (VolumeSetting over its SliderSetting and AudioSlider) on a
        /// mixer whose volume the save system set to 0.5 at start, bound as SettingsScreen does.
        /// </summary>
        private (VolumeSetting row, Slider slider, AudioMixer mixer) OpenVolumeRow()
        {
            InputTests.StartGameInput();
            var mixer = ScriptableObject.CreateInstance<AudioMixer>();
            var control = ScriptableObject.CreateInstance<VolumeControl>();
            Set(control, "AudioMixerGroup", mixer.FindMatchingGroups("Master")[0]);
            Set(control, "volumeParameter", "MusicVolume");
            control.SetVolume(0.5f);

            var rowObject = new GameObject("Music volume", typeof(RectTransform));
            rowObject.SetActive(false);
            var sliderObject = new GameObject("Slider", typeof(RectTransform));
            sliderObject.transform.SetParent(rowObject.transform);
            var slider = sliderObject.AddComponent<Slider>();
            var audioSlider = Set(sliderObject.AddComponent<AudioSlider>(), "volumeSetting", control);
            var sliderSetting = rowObject.AddComponent<SliderSetting>();
            Set(sliderSetting, "slider", slider);
            Set(sliderSetting, "pointerEvents", sliderObject.AddComponent<PointerEvents>());
            var row = rowObject.AddComponent<VolumeSetting>();
            Set(row, "sliderSetting", sliderSetting);
            Set(row, "audioSlider", audioSlider);
            rowObject.SetActive(true);

            row.Initialize(1f);
            EngineLoop.RunFrame(1f / 60f);
            return (row, slider, mixer);
        }

        [Theory]
        [InlineData(0.1f, -40f)]
        [InlineData(0.005f, -80f)]
        [InlineData(0f, -80f)]
        public void DraggingTheVolumeSliderSetsTheMixerDecibels(float sliderValue, float decibels)
        {
            var (_, slider, mixer) = OpenVolumeRow();

            slider.value = sliderValue;

            Assert.True(mixer.GetFloat("MusicVolume", out float set));
            Assert.Equal(decibels, set, 3);
        }

        [Fact]
        public void ArrowStepsTheVolumeOnlyWhileTheRowIsHovered()
        {
            var (row, slider, _) = OpenVolumeRow();

            InputTests.Tap("<Keyboard>/rightArrow");
            Assert.Equal(0.5f, slider.value, 3);

            row.ShowState(IButton.State.Hovered);
            InputTests.Tap("<Keyboard>/rightArrow");
            // One 0.1 step: the arrows step the row and do not also move it as a stick does.
            Assert.Equal(0.6f, slider.value, 3);

            row.ShowState(IButton.State.NotHovered);
            float hovered = slider.value;
            InputTests.Tap("<Keyboard>/leftArrow");
            Assert.Equal(hovered, slider.value);
        }

        [Fact]
        public void ARowLeftOnAnotherPageTakesNoArrowsAndOneEnterOpensOrClosesADropDown()
        {
            SettingsScreen screen = OpenSettings();
            Slider volume = Get<Slider>(Get<SliderSetting>(Get<VolumeSetting>(screen, "masterVolumeSetting"), "sliderSetting"), "slider");
            float level = volume.value;
            TMP_Dropdown resolutions = Get<TMP_Dropdown>(Get<ResolutionDropdownSetting>(screen, "resolutionSetting"), "dropdown");

            // The master volume row is hovered, then the Display page shown (E), where the arrow
            // lands on the first row, Language, and leaves the volume alone.
            Press("<Keyboard>/downArrow");
            Press("<Keyboard>/e");
            Press("<Keyboard>/rightArrow");
            Assert.Equal(level, volume.value);

            // On the first opening of Settings and on a later one, Enter on the resolution opens its
            // list, and the Enter that confirms a choice closes it.
            for (int opening = 1; opening <= 2; opening++)
            {
                Press("<Keyboard>/downArrow");
                Press("<Keyboard>/enter");
                Assert.True(resolutions.IsExpanded);
                Press("<Keyboard>/downArrow");
                Press("<Keyboard>/enter");
                Assert.False(resolutions.IsExpanded);
                Assert.Equal(opening, resolutions.value);

                Press("<Keyboard>/escape", 1f);
                Press("<Keyboard>/enter", 1f);
                Press("<Keyboard>/e");
                Press("<Keyboard>/rightArrow");
            }
        }

        [Fact]
        public void TheDisplayPagesTogglesAreReachedAndSwitchedByKeys()
        {
            OpenSettings();
            int vSync = QualitySettings.vSyncCount;

            // VSync is the fourth row of the Display page (E), below the three drop-downs.
            Press("<Keyboard>/e");
            for (int i = 0; i < 4; i++)
            {
                Press("<Keyboard>/downArrow");
            }
            Press("<Keyboard>/enter");

            Assert.Equal(vSync > 0 ? 0 : 1, QualitySettings.vSyncCount);
        }
    }
}
