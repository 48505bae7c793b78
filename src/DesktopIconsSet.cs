/*
 * Picks the glyph for a mouse or keyboard binding. A null binding gets the unbound glyph, and the
 * three mouse buttons and a fixed set of named keys get glyphs assigned in the inspector. Any
 * other control gets a glyph built at runtime from the binding's display string; that glyph is
 * added to a sprite asset through a generator made from the template and cached by control path.
 * Init must run before the first runtime glyph is needed, because it creates that generator and
 * empties the cache.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

[CreateAssetMenu(menuName = "Input/UI/DesktopIconsSet")]
public class DesktopIconsSet : GamepadIcons
{
	[SerializeField] private TMP_SpriteAsset spriteAsset;
	/// <summary>
	/// Passed to RuntimeSpriteAssetGenerator in Init; generated glyphs carry whichever sprite asset
	/// that generator reports for them.
	/// </summary>
	[SerializeField] private TMP_SpriteAsset spriteAssetTemplate;

	[SerializeField] private GlyphData unboundGlyph;

	[Header("Mouse")]
	[SerializeField] private GlyphData leftMouseButton;
	[SerializeField] private GlyphData rightMouseButton;
	[SerializeField] private GlyphData middleMouseButton;

	[Space]
	[Header("Keyboard")]
	[SerializeField] private GlyphData keyTab;
	[SerializeField] private GlyphData keyCapsLock;
	[SerializeField] private GlyphData keyLeftShift;
	[SerializeField] private GlyphData keyLeftCtrl;
	[SerializeField] private GlyphData keyLeftAlt;
	[SerializeField] private GlyphData keyEnter;
	[SerializeField] private GlyphData keyRightShift;
	[SerializeField] private GlyphData keyRightCtrl;
	[SerializeField] private GlyphData keyRightAlt;
	[SerializeField] private GlyphData keySpace;
	[SerializeField] private GlyphData keyArrowUp;
	[SerializeField] private GlyphData keyArrowDown;
	[SerializeField] private GlyphData keyArrowLeft;
	[SerializeField] private GlyphData keyArrowRight;

	/// <summary>
	/// Keyed by control path alone, so the same path on two devices resolves to whichever glyph was
	/// built first; Init empties it.
	/// </summary>
	private Dictionary<string, GlyphData> runtimeGeneratedGlyphs = new();
	private RuntimeSpriteAssetGenerator runtimeSpriteAssetGenerator;

	/// <summary>
	/// Shared by every generated glyph: a 256 by 256 box whose top sits 192 above the baseline,
	/// leaving 64 below it, and whose advance equals its full width.
	/// </summary>
	private UnityEngine.TextCore.GlyphMetrics defaultGlyphMetrics = new UnityEngine.TextCore.GlyphMetrics()
	{
		width = 256,
		height = 256,
		horizontalBearingX = 0,
		horizontalBearingY = 192,
		horizontalAdvance = 256
	};

	private float defaultGlyphScale = 1.35f;

	public Sprite GetSprite(InputBinding? inputBinding)
	{
		return GetGlyphData(inputBinding).sprite;
	}

	public void Init()
	{
		// Clearing before replacing the generator drops glyphs that were registered with the
		// previous one.
		runtimeGeneratedGlyphs.Clear();
		runtimeSpriteAssetGenerator = new RuntimeSpriteAssetGenerator(spriteAssetTemplate);
	}

	public GlyphData GetGlyphData(InputBinding? inputBinding)
	{
		if (inputBinding == null) return unboundGlyph; // return not found glyph

		// Only the device name and control path decide the match; a binding to the mouse's left
		// button matches leftButton under Mouse, while the keyboard escape key falls through to
		// generation.
		var pathA = ((InputBinding)inputBinding).ToDisplayString(out var deviceName, out var pathB);

		if (deviceName == "Mouse")
		{
			return pathB switch
			{
				"leftButton" => leftMouseButton,
				"rightButton" => rightMouseButton,
				"middleButton" => middleMouseButton,
				_ => GenerateGlyphData((InputBinding)inputBinding)
			};
		}
		else
		{
			// Any device other than Mouse reaches this switch, so a control on another device
			// whose path matches one of these names also gets the keyboard glyph.
			return pathB switch
			{
				"tab" => keyTab,
				"capsLock" => keyCapsLock,
				"leftShift" => keyLeftShift,
				"leftCtrl" => keyLeftCtrl,
				"leftAlt" => keyLeftAlt,
				"enter" => keyEnter,
				"rightShift" => keyRightShift,
				"rightCtrl" => keyRightCtrl,
				"rightAlt" => keyRightAlt,
				"space" => keySpace,
				"upArrow" => keyArrowUp,
				"downArrow" => keyArrowDown,
				"leftArrow" => keyArrowLeft,
				"rightArrow" => keyArrowRight,
				_ => GenerateGlyphData((InputBinding)inputBinding)
			};
		}
	}

	private GlyphData GenerateGlyphData(InputBinding inputBinding)
	{
		// The display string is recomputed because the image is drawn from it, while the control
		// path serves as the cache key.
		var path = inputBinding.ToDisplayString(out var deviceName, out var controlPath);

		if (runtimeGeneratedGlyphs.ContainsKey(controlPath))
		{
			return runtimeGeneratedGlyphs[controlPath];
		}

		// Each cache miss renders one image at size 256 and adds one glyph to the runtime sprite
		// asset; later lookups for the same path reuse it.
		var sprite = InputManager.GetInstance().GlyphGenerator.GenerateGlyph(path, 256);

		runtimeSpriteAssetGenerator.CreateGlyph(sprite, defaultGlyphScale, defaultGlyphMetrics);
		var created = runtimeSpriteAssetGenerator.GetGlyphData(sprite);

		// The same sprite fills both sprite fields, and the asset and glyph name come from the
		// generator's record for that sprite.
		var glyphData = new GlyphData() {
			sprite = sprite,
			fontSprite = sprite,
			spriteAsset = created.SpriteAsset,
			spriteAssetGlyphName = created.GlyphName
		};

		runtimeGeneratedGlyphs.Add(controlPath, glyphData);

		return glyphData;
	}
}
