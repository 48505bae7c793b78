/*
 * Adapts a Unity Input System action to the shared button interface and supplies the icon helpers
 * used by the Unity wrappers. UnityButtonInputAction polls press state straight from the action.
 * It republishes the action's performed callback as Performed, tagged with whether the control was
 * a thumbstick and whether it was a gamepad. Gamepad callbacks can be filtered out.
 * UnityInputIconProvider picks a binding, either the first in the current control scheme or one
 * chosen by a resolver. It then asks the InputManager singleton for a gamepad icon when a gamepad
 * is active, and for a desktop icon otherwise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace InputActionsSystem.Unity
{
    public class UnityButtonInputAction : IButtonInput, IInputAction
    {
        readonly InputAction inputAction;
        bool enabled;
        /// <summary>
        /// Optional picker that chooses which of the action's bindings drives the sprite, glyph and
        /// display string; when null, the first binding of the current control scheme is used.
        /// </summary>
        Func<IReadOnlyList<InputBinding>, InputBinding> spriteBindingResolver;

        public InputAction InputAction => inputAction;

        public event Action<ButtonInputContext> Performed;

        /// <summary>
        /// These read the action directly, so they ignore the gamepad filter and keep reporting
        /// after Disable, which leaves the action enabled.
        /// </summary>
        public bool WasPressedThisFrame => inputAction.WasPressedThisFrame();
        public bool WasReleasedThisFrame => inputAction.WasReleasedThisFrame();
        public bool IsPressed => inputAction.IsPressed();

        public string ActionID => inputAction.name;

        public UnityButtonInputAction(InputAction unityInputAction)
        {
            this.inputAction = unityInputAction;
        }

        public void Enable()
        {
            if (enabled)
            {
                return;
            }

            enabled = true;

            inputAction.Enable();
            inputAction.performed += OnPerformed;
        }

        public void Disable()
        {
            if (!enabled)
            {
                return;
            }

            enabled = false;

            // Only the callback is removed; the InputAction itself stays enabled.
            inputAction.performed -= OnPerformed;
        }

        /// <summary>
        /// Applies only to Performed; the polling properties still see gamepad input.
        /// </summary>
        bool gamepadInputAllowed = true;

        public void AllowGamepadInput()
        {
            gamepadInputAllowed = true;
        }

        public void DisallowGamepadInput()
        {
            gamepadInputAllowed = false;
        }

        void OnPerformed(InputAction.CallbackContext ctx)
        {
            if (!gamepadInputAllowed && ctx.control.device is Gamepad)
            {
                return;
            }

            // The binding that produced this control is resolved so its effective path, which
            // includes any overrides, can be checked for a stick segment. For example, a path
            // containing "leftStick" marks the event as thumbstick input.
            string effectivePath = ctx.action.GetBindingForControl(ctx.control).Value.effectivePath;
            bool isThumbstick = effectivePath.Contains("leftStick") || effectivePath.Contains("rightStick");
            bool isGamepad = ctx.control.device is Gamepad;

            Performed?.Invoke(new(isThumbstick, isGamepad));
        }

        public void SetSpriteBindingResolver(Func<IReadOnlyList<InputBinding>, InputBinding> spriteBindingResolver)
        {
            this.spriteBindingResolver = spriteBindingResolver;
        }

        public Sprite GetSprite()
        {
            if (spriteBindingResolver != null)
            {
                return UnityInputIconProvider.GetSprite(spriteBindingResolver(inputAction.bindings));
            }

            return UnityInputIconProvider.GetSprite(inputAction);
        }

        public SpriteAssetGlyphData GetSpriteAssetGlyphData()
        {
            if (spriteBindingResolver != null)
            {
                return UnityInputIconProvider.GetSpriteAssetGlyphData(spriteBindingResolver(inputAction.bindings));
            }

            return UnityInputIconProvider.GetSpriteAssetGlyphData(inputAction);
        }

        public string GetDisplayString()
        {
            if (spriteBindingResolver != null)
            {
                return UnityInputIconProvider.GetDisplayString(spriteBindingResolver(inputAction.bindings));
            }

            return UnityInputIconProvider.GetDisplayString(inputAction);
        }
    }

    public static class UnityInputIconProvider
    {
        public static Sprite GetSprite(InputAction inputAction)
        {
            return GetSprite(GetFirstInputBinding(inputAction));
        }

        public static Sprite GetSprite(InputBinding? binding)
        {
            var gamepadType = GamepadTypeUtility.GetGamepadType(Singleton<InputManager>.GetInstance().UnityInputManager.ActiveGamepad);

            // The active gamepad, not the binding, decides which icon set is asked.
            if (gamepadType != GamepadType.None)
            {
                return Singleton<InputManager>.GetInstance().GamepadIconsProvider.GetSprite(binding, gamepadType, false);
            }

            return Singleton<InputManager>.GetInstance().DesktopIcons.GetSprite(binding);
        }

        static InputBinding? GetFirstInputBinding(InputAction inputAction)
        {
            var currentControlScheme = Singleton<InputManager>.GetInstance().UnityInputManager.PlayerInput.currentControlScheme;

            // MaskByGroup matches bindings whose groups include the current control scheme name;
            // GetBindingIndex returns the first such index, or -1 when there is none.
            int index = inputAction.GetBindingIndex(InputBinding.MaskByGroup(currentControlScheme));

            if (index == -1)
            {
                return null;
            }

            return inputAction.bindings[index];
        }

        public static SpriteAssetGlyphData GetSpriteAssetGlyphData(InputAction inputAction)
        {
            return GetSpriteAssetGlyphData(GetFirstInputBinding(inputAction));
        }

        public static SpriteAssetGlyphData GetSpriteAssetGlyphData(InputBinding? binding)
        {
            var gamepadType = GamepadTypeUtility.GetGamepadType(Singleton<InputManager>.GetInstance().UnityInputManager.ActiveGamepad);

            if (gamepadType != GamepadType.None)
            {
                return Singleton<InputManager>.GetInstance().GamepadIconsProvider.GetSpriteAssetGlyphData(gamepadType, binding);
            }
            else
            {
                var glyphData = Singleton<InputManager>.GetInstance().DesktopIcons.GetGlyphData(binding);
                return new SpriteAssetGlyphData(glyphData.spriteAsset, glyphData.spriteAssetGlyphName);
            }
        }

        public static string GetDisplayString(InputAction inputAction)
        {
            return GetDisplayString(GetFirstInputBinding(inputAction));
        }

        public static string GetDisplayString(InputBinding? binding)
        {
            if (binding == null)
            {
                // A missing binding is shown as a question mark rather than an empty label.
                return "?";
            }

            return binding.Value.ToDisplayString();
        }
    }
}
