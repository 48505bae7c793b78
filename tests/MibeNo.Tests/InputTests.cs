using System.Linq;
using InputActionsSystem;
using InputActionsSystem.UnitySteamHybrid;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// The player's input as the game runs it: the InputManager of the main scene on Unity input
    /// (Steam is absent), with the key bindings the game loads from PlayerPrefs at start.
    /// </summary>
    public class InputTests : EngineTest
    {
        /// <summary>
        /// The scene's input objects, wired as the scene wires them, started for one frame, then
        /// what GameManager does: the saved rebinds loaded (Start) and Unity input chosen because
        /// Steam has no controller (Update).
        /// </summary>
        internal static InputManager StartGameInput()
        {
            RepeatOnHoldInteraction.Initialize();

            var root = new GameObject("Input");
            root.SetActive(false);
            var playerInput = root.AddComponent<PlayerInput>();
            // The scene's PlayerInput holds the project's actions asset, the one InputMaster is made from.
            playerInput.actions = Get<InputActionAsset>(new InputMaster(), "asset");
            var unityInput = root.AddComponent<UnityInputManager>();
            Set(unityInput, "playerInput", playerInput);
            Set(unityInput, "mouseMovementTracking", root.AddComponent<MouseMovementTracking>());

            var gamepadIcons = ScriptableObject.CreateInstance<GamepadIconsProvider>();
            Set(gamepadIcons, "playStationIcons", ScriptableObject.CreateInstance<PlayStationIcons>());
            Set(gamepadIcons, "xboxIcons", ScriptableObject.CreateInstance<XboxIcons>());

            var manager = root.AddComponent<InputManager>();
            Set(manager, "defaultDesktopScheme", "Keyboard&Mouse");
            Set(manager, "defaultGamepadScheme", "Gamepad");
            Set(manager, "alternativeGamepadScheme", "Gamepad");
            Set(manager, "gamepadIcons", gamepadIcons);
            Set(manager, "desktopIcons", ScriptableObject.CreateInstance<DesktopIconsSet>());
            Set(manager, "unityInputManager", unityInput);
            root.SetActive(true);
            EngineLoop.RunFrame(1f / 60f);

            manager.InputMaster.LoadBindingOverridesFromJson(PlayerPrefs.GetString("bindings_overrides"));
            manager.NotifyRebind();
            manager.SwitchToUnityInput();
            return manager;
        }

        /// <summary>
        /// Presses and releases a control between frames, then runs the frame the press belongs to.
        /// </summary>
        internal static void Tap(string control)
        {
            InputSystem.FeedInput(control, 1f);
            EngineLoop.RunFrame(1f / 60f);
            InputSystem.FeedInput(control, 0f);
            EngineLoop.RunFrame(1f / 60f);
        }

        [Fact]
        public void FedKeyFiresTheGameActionAndNothingFiresWithoutInput()
        {
            UniversalButtonAction dash = StartGameInput().ActionsHandler.InGame_Dash;
            int performed = 0;
            dash.Performed += _ => performed++;

            RunFor(0.5f);
            Assert.Equal(0, performed);
            Assert.False(dash.IsPressed);

            InputSystem.FeedInput("<Keyboard>/space", 1f);
            EngineLoop.RunFrame(1f / 60f);
            Assert.Equal(1, performed);
            Assert.True(dash.WasPressedThisFrame);
            Assert.True(dash.IsPressed);

            EngineLoop.RunFrame(1f / 60f);
            Assert.False(dash.WasPressedThisFrame);
            InputSystem.FeedInput("<Keyboard>/space", 0f);
            EngineLoop.RunFrame(1f / 60f);
            Assert.True(dash.WasReleasedThisFrame);
            Assert.Equal(1, performed);
        }

        /// <summary>
        /// The Controls page of the main menu's settings, in the host's scene: the Dash row,
        /// clicked, takes the next key pressed; the game saves it, and the next start loads it.
        /// </summary>
        [Fact]
        public void TheControlsPageRebindsDashToTheNextKeyPressedWhichDashesAfterARestart()
        {
            // Settings' fourth tab (E moves on) is Controls, Dash first.
            OpenSettings();
            for (int i = 0; i < 3; i++)
            {
                Press("<Keyboard>/e");
            }
            Press("<Keyboard>/downArrow");
            Press("<Keyboard>/enter");
            Press("<Keyboard>/v");
            RebindActionUI row = Object.FindObjectsOfType<RebindActionUI>().Single(x => x.name == "Dash");
            Assert.Equal("V", Get<TMPro.TextMeshProUGUI>(row, "bindingText").text);
            Assert.Empty(Errors);

            EngineLoop.Reset();
            StartHost();
            int performed = 0;
            InputManager.GetInstance().ActionsHandler.InGame_Dash.Performed += _ => performed++;
            Tap("<Keyboard>/space");
            Assert.Equal(0, performed);
            Tap("<Keyboard>/v");
            Assert.Equal(1, performed);
        }

        [Fact]
        public void GamepadPressMovesTheGameOntoTheGamepadSchemeAndAKeyBringsItBack()
        {
            InputManager manager = StartGameInput();
            Tap("<Keyboard>/space");
            Tap("<XInputController>/buttonSouth");
            Assert.Equal(GamepadType.Xbox, manager.ActiveGamepad);

            ButtonInputContext performed = null;
            manager.ActionsHandler.InGame_Dash.Performed += ctx => performed = ctx;
            Tap("<XInputController>/buttonSouth");
            Assert.True(performed.IsGamepad);

            Tap("<Keyboard>/space");
            Assert.Equal(GamepadType.None, manager.ActiveGamepad);
            Assert.False(performed.IsGamepad);
        }
    }
}
