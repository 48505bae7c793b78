/*
 * Turns gamepad input into a sprite, or into a TMP sprite asset and glyph name for rich text. The
 * input can be a Unity Input System binding or a Steam Input action origin. Init must run before
 * any lookup: it clears and refills two maps from the PlayStation and Xbox icon sets, one keyed by
 * gamepad type and control path, the other by Steam origin. A Steam origin with no mapped glyph
 * falls back to Steam's own glyph image file, which is loaded once per path and cached. For text
 * use, that sprite is wrapped into a runtime sprite asset.
 */
using System.Collections.Generic;
using System.IO;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.TextCore;

[CreateAssetMenu(menuName = "Input/UI/GamepadIconsProvider")]
public class GamepadIconsProvider : ScriptableObject
{
    private const int FirstUntranslatedActionOrigin = 406;

    [SerializeField]
    private GlyphData unboundGlyph;

    [SerializeField]
    private PlayStationIcons playStationIcons;

    [SerializeField]
    private XboxIcons xboxIcons;

    [SerializeField]
    private TMP_SpriteAsset spriteAssetTemplate;

    [SerializeField]
    private bool forceXbox;
    /// <summary>
    /// Built in Init from spriteAssetTemplate; it wraps Steam fallback sprites into their own
    /// sprite assets.
    /// </summary>
    private RuntimeSpriteAssetGenerator runtimeSpriteAssetGenerator;

    /// <summary>
    /// Keys pair the gamepad type with the control path that ToDisplayString yields, such as (Xbox,
    /// "buttonSouth").
    /// </summary>
    private Dictionary<(GamepadType, string), GlyphData> unityInputToGlyphMap = new Dictionary<(GamepadType, string), GlyphData>();
    /// <summary>
    /// Keyed by origin alone, so each Steam origin maps to a single glyph across both icon sets.
    /// </summary>
    private Dictionary<EInputActionOrigin, GlyphData> steamInputToGlyphMap = new Dictionary<EInputActionOrigin, GlyphData>();
    private Dictionary<string, Sprite> cachedSteamSprites = new Dictionary<string, Sprite>();

    /// <summary>
    /// A new array is built on each read, and its order sets which icon set is mapped first.
    /// </summary>
    private ICommonGamepadIcons[] CommonIconsSets => new ICommonGamepadIcons[] { playStationIcons, xboxIcons };

    /// <summary>
    /// Used for runtime glyphs. Each is 256 by 256 with its top 192 units above the baseline,
    /// leaving 64 below, and it advances the pen by its full width.
    /// </summary>
    private GlyphMetrics defaultGlyphMetrics = new GlyphMetrics()
    {
        width = 256,
        height = 256,
        horizontalBearingX = 0,
        horizontalBearingY = 192,
        horizontalAdvance = 256,
    };

    private float defaultGlyphScale = 1.35f;

    public void Init()
    {
        runtimeSpriteAssetGenerator = new RuntimeSpriteAssetGenerator(spriteAssetTemplate);

        unityInputToGlyphMap.Clear();
        steamInputToGlyphMap.Clear();

        foreach (var commonIconsSet in CommonIconsSets)
        {
            var gamepadType = commonIconsSet.GamepadType;
            void CreateMapping(string unityInput, EInputActionOrigin[] steamInputs, GlyphData glyphData)
            {
                // Dictionary.Add throws on a duplicate key. A control path may appear only once
                // per gamepad type, and a Steam origin only once across all sets, or Init stops
                // partway.
                unityInputToGlyphMap.Add((gamepadType, unityInput), glyphData);
                foreach (var steamInput in steamInputs)
                {
                    steamInputToGlyphMap.Add(steamInput, glyphData);
                }
            }

            // These control path strings are looked up verbatim against the path from
            // ToDisplayString, so a binding whose path differs finds no glyph.
            CreateMapping("dpad", commonIconsSet.GetSteamDPadOrigins(), commonIconsSet.Dpad);
            CreateMapping("dpad/up", commonIconsSet.GetSteamDPadNorthButtonOrigins(), commonIconsSet.DpadUp);
            CreateMapping("dpad/down", commonIconsSet.GetSteamDPadSouthButtonOrigins(), commonIconsSet.DpadDown);
            CreateMapping("dpad/left", commonIconsSet.GetSteamDPadWestButtonOrigins(), commonIconsSet.DpadLeft);
            CreateMapping("dpad/right", commonIconsSet.GetSteamDPadEastButtonOrigins(), commonIconsSet.DpadRight);

            CreateMapping("buttonNorth", commonIconsSet.GetSteamNorthButtonOrigins(), commonIconsSet.ButtonNorth);
            CreateMapping("buttonSouth", commonIconsSet.GetSteamSouthButtonOrigins(), commonIconsSet.ButtonSouth);
            CreateMapping("buttonWest", commonIconsSet.GetSteamWestButtonOrigins(), commonIconsSet.ButtonWest);
            CreateMapping("buttonEast", commonIconsSet.GetSteamEastButtonOrigins(), commonIconsSet.ButtonEast);

            CreateMapping("leftStick", commonIconsSet.GetSteamLeftStickOrigins(), commonIconsSet.LeftStick);
            CreateMapping("leftStickPress", commonIconsSet.GetSteamLeftStickPressOrigins(), commonIconsSet.LeftStickPress);
            CreateMapping("leftStick/up", commonIconsSet.GetSteamLeftStickMoveUpButtonOrigins(), commonIconsSet.LeftStickMoveUp);
            CreateMapping("leftStick/down", commonIconsSet.GetSteamLeftStickMoveDownButtonOrigins(), commonIconsSet.LeftStickMoveDown);
            CreateMapping("leftStick/left", commonIconsSet.GetSteamLeftStickMoveLeftButtonOrigins(), commonIconsSet.LeftStickMoveLeft);
            CreateMapping("leftStick/right", commonIconsSet.GetSteamLeftStickMoveRightButtonOrigins(), commonIconsSet.LeftStickMoveRight);

            CreateMapping("rightStick", commonIconsSet.GetSteamRightStickOrigins(), commonIconsSet.RightStick);
            CreateMapping("rightStickPress", commonIconsSet.GetSteamRightStickPressOrigins(), commonIconsSet.RightStickPress);
            CreateMapping("rightStick/up", commonIconsSet.GetSteamRightStickMoveUpButtonOrigins(), commonIconsSet.RightStickMoveUp);
            CreateMapping("rightStick/down", commonIconsSet.GetSteamRightStickMoveDownButtonOrigins(), commonIconsSet.RightStickMoveDown);
            CreateMapping("rightStick/left", commonIconsSet.GetSteamRightStickMoveLeftButtonOrigins(), commonIconsSet.RightStickMoveLeft);
            CreateMapping("rightStick/right", commonIconsSet.GetSteamRightStickMoveRightButtonOrigins(), commonIconsSet.RightStickMoveRight);

            CreateMapping("leftShoulder", commonIconsSet.GetSteamLeftShoulderButtonOrigins(), commonIconsSet.LeftShoulder);
            CreateMapping("rightShoulder", commonIconsSet.GetSteamRightShoulderButtonOrigins(), commonIconsSet.RightShoulder);

            CreateMapping("leftTrigger", commonIconsSet.GetSteamLeftTriggerButtonOrigins(), commonIconsSet.LeftTrigger);
            CreateMapping("rightTrigger", commonIconsSet.GetSteamRightTriggerButtonOrigins(), commonIconsSet.RightTrigger);

            // The Unity paths "select" and "start" map to the sets' left and right menu glyphs.
            CreateMapping("select", commonIconsSet.GetSteamLeftMenuButtonOrigins(), commonIconsSet.LeftMenu);
            CreateMapping("start", commonIconsSet.GetSteamRightMenuButtonOrigins(), commonIconsSet.RightMenu);
        }
    }

    public Sprite GetSprite(InputBinding? inputBinding, GamepadType gamepadType, bool fontStyle = false)
    {
        // A missing binding shows the unbound glyph rather than nothing.
        if (inputBinding == null)
        {
            return ExtractSpriteFromGlyphData(unboundGlyph, fontStyle);
        }

        // With forceXbox on, every gamepad type other than None uses the Xbox glyphs; None is left
        // unchanged.
        if (forceXbox && gamepadType != GamepadType.None)
        {
            gamepadType = GamepadType.Xbox;
        }

        // Only the control path output is used. A null path, or a path with no mapped glyph or no
        // usable sprite, yields null.
        inputBinding.Value.ToDisplayString(out _, out var controlPath);
        if (controlPath == null)
        {
            return default;
        }

        if (unityInputToGlyphMap.TryGetValue((gamepadType, controlPath), out var glyphData))
        {
            var sprite = ExtractSpriteFromGlyphData(glyphData, fontStyle);
            if (sprite != null)
            {
                return sprite;
            }
        }

        return default;
    }

    public SpriteAssetGlyphData GetSpriteAssetGlyphData(GamepadType gamepadType, InputBinding? inputBinding)
    {
        if (inputBinding == null)
        {
            return new SpriteAssetGlyphData(unboundGlyph.spriteAsset, unboundGlyph.spriteAssetGlyphName);
        }

        if (forceXbox && gamepadType != GamepadType.None)
        {
            gamepadType = GamepadType.Xbox;
        }

        inputBinding.Value.ToDisplayString(out _, out var controlPath);

        // A lookup that misses returns null rather than the unbound glyph, so callers get null for
        // unmapped controls.
        if (unityInputToGlyphMap.TryGetValue((gamepadType, controlPath), out var glyphData))
        {
            return new SpriteAssetGlyphData(glyphData.spriteAsset, glyphData.spriteAssetGlyphName);
        }

        return null;
    }

    private Sprite ExtractSpriteFromGlyphData(GlyphData glyphData, bool fontStyle)
    {
        // With fontStyle set, the text variant fontSprite is preferred and the plain sprite is the
        // fallback; without it, only the plain sprite counts. These are Unity object comparisons,
        // so destroyed sprites also count as missing.
        if (fontStyle)
        {
            if (glyphData.fontSprite!=null)
                return glyphData.fontSprite;
            if (glyphData.sprite!=null)
                return glyphData.sprite;
        }
        else
        {
            if (glyphData.sprite!=null)
                return glyphData.sprite;
        }
        return default;
    }

    public Sprite GetSprite(ESteamInputType steamInputType, EInputActionOrigin inputActionOrigin, bool fontStyle = false)
    {
        // An origin whose value is at least FirstUntranslatedActionOrigin is translated for the
        // given controller type first, so the checks below work on the translated origin.
        if ((int)inputActionOrigin >= FirstUntranslatedActionOrigin)
        {
            inputActionOrigin = SteamInput.TranslateActionOrigin(steamInputType, inputActionOrigin);
        }

        // An unbound origin shows the unbound glyph.
        if (inputActionOrigin == EInputActionOrigin.k_EInputActionOrigin_None)
        {
            return ExtractSpriteFromGlyphData(unboundGlyph, fontStyle);
        }

        // A mapped glyph wins. Steam is asked for its glyph file only when the glyph is missing or
        // has no usable sprite.
        if (steamInputToGlyphMap.TryGetValue(inputActionOrigin, out var glyphData))
        {
            var sprite = ExtractSpriteFromGlyphData(glyphData, fontStyle);
            if (sprite != null)
            {
                return sprite;
            }
        }

        var glyphPath = SteamInput.GetGlyphForActionOrigin_Legacy(inputActionOrigin);
        if (glyphPath == null)
        {
            return default;
        }

        // Each file is read and decoded once, and later calls for the same path return the cached
        // sprite. LoadImage replaces the texture's 2 by 2 starting size with the image's own size,
        // and the sprite's pivot is its centre.
        if (!cachedSteamSprites.ContainsKey(glyphPath))
        {
            var fileData = File.ReadAllBytes(glyphPath);
            var tex = new Texture2D(2, 2);
            tex.LoadImage(fileData);
            var createdSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));

            cachedSteamSprites[glyphPath] = createdSprite;
        }

        return cachedSteamSprites[glyphPath];
    }

    public SpriteAssetGlyphData GetSpriteAssetGlyphData(ESteamInputType steamInputType, EInputActionOrigin inputActionOrigin)
    {
        if ((int)inputActionOrigin >= FirstUntranslatedActionOrigin)
        {
            inputActionOrigin = SteamInput.TranslateActionOrigin(steamInputType, inputActionOrigin);
        }

        if (inputActionOrigin == EInputActionOrigin.k_EInputActionOrigin_None)
        {
            return new SpriteAssetGlyphData(unboundGlyph.spriteAsset, unboundGlyph.spriteAssetGlyphName);
        }

        // A glyph name from the icon sets lets rich text use a prebuilt sprite asset. An empty
        // name drops through to the runtime path.
        if (steamInputToGlyphMap.TryGetValue(inputActionOrigin, out var glyphData))
        {
            if (!string.IsNullOrEmpty(glyphData.spriteAssetGlyphName))
            {
                return new SpriteAssetGlyphData(glyphData.spriteAsset, glyphData.spriteAssetGlyphName);
            }
        }

        // The fallback asks for the font style sprite and wraps it in a one-glyph sprite asset.
        // That asset is built at most once per sprite, with scale 1.35 and the default metrics.
        var sprite = GetSprite(steamInputType, inputActionOrigin, true);
        if (!runtimeSpriteAssetGenerator.GlyphExists(sprite))
        {
            runtimeSpriteAssetGenerator.CreateGlyph(sprite, defaultGlyphScale, defaultGlyphMetrics);
        }

        var glyph = runtimeSpriteAssetGenerator.GetGlyphData(sprite);
        return glyph;
    }
}
