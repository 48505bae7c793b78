/*
 * Wraps a Unity Input System action as a Vector2 analog input. Its value is read live on every
 * access, and its icon, glyph and display text come from UnityInputIconProvider.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace InputActionsSystem.Unity
{
    public class UnityAnalogInputAction : IAnalogInput
    {
        readonly InputAction inputAction;

        public UnityAnalogInputAction(InputAction inputAction)
        {
            this.inputAction = inputAction;
            // The action is enabled once here; this wrapper has no Disable.
            inputAction.Enable();
        }

        public Vector2 Value => inputAction.ReadValue<Vector2>();

        public Sprite GetSprite()
        {
            return UnityInputIconProvider.GetSprite(inputAction);
        }

        public SpriteAssetGlyphData GetSpriteAssetGlyphData()
        {
            return UnityInputIconProvider.GetSpriteAssetGlyphData(inputAction);
        }

        public string GetDisplayString()
        {
            return UnityInputIconProvider.GetDisplayString(inputAction);
        }
    }
}
