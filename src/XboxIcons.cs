/*
 * Supplies Xbox glyphs and the Steam Input action origins for each, with the same property and
 * method names as the PlayStation icons. The glyphs are assigned in the inspector and are
 * read-only to code. Each GetSteam...Origins method returns a newly built array for the control
 * its same-named property depicts, listing the Xbox 360 origin before the Xbox One origin. Face
 * buttons keep positional names, so South is A, East is B, West is X and North is Y.
 */
using Steamworks;
using UnityEngine;

[CreateAssetMenu(menuName = "Input/UI/XboxIcons")]
public class XboxIcons : GamepadIcons, ICommonGamepadIcons
{
	/// <summary>
	/// Constant for this asset type; the PlayStation set reports PlayStation instead.
	/// </summary>
	public GamepadType GamepadType => GamepadType.Xbox;

	/// <summary>
	/// Backing fields are serialized through the field-targeted attribute, so each glyph is set on
	/// the asset while code can only read it.
	/// </summary>
	[field: SerializeField] public GlyphData Dpad { get; private set; }
	[field: SerializeField] public GlyphData DpadUp { get; private set; }
	[field: SerializeField] public GlyphData DpadDown { get; private set; }
	[field: SerializeField] public GlyphData DpadLeft { get; private set; }
	[field: SerializeField] public GlyphData DpadRight { get; private set; }

	/// <summary>
	/// North, South, East and West pair with Y, A, B and X in the origin methods below.
	/// </summary>
	[field: SerializeField] public GlyphData ButtonNorth { get; private set; }
	[field: SerializeField] public GlyphData ButtonSouth { get; private set; }
	[field: SerializeField] public GlyphData ButtonEast { get; private set; }
	[field: SerializeField] public GlyphData ButtonWest { get; private set; }

	/// <summary>
	/// Besides the whole stick and its click, each stick has four direction glyphs paired with
	/// Steam's stick-as-D-pad origins.
	/// </summary>
	[field: SerializeField] public GlyphData LeftStick { get; private set; }
	[field: SerializeField] public GlyphData LeftStickPress { get; private set; }
	[field: SerializeField] public GlyphData LeftStickMoveUp { get; private set; }
	[field: SerializeField] public GlyphData LeftStickMoveDown { get; private set; }
	[field: SerializeField] public GlyphData LeftStickMoveLeft { get; private set; }
	[field: SerializeField] public GlyphData LeftStickMoveRight { get; private set; }

	[field: SerializeField] public GlyphData RightStick { get; private set; }
	[field: SerializeField] public GlyphData RightStickPress { get; private set; }
	[field: SerializeField] public GlyphData RightStickMoveUp { get; private set; }
	[field: SerializeField] public GlyphData RightStickMoveDown { get; private set; }
	[field: SerializeField] public GlyphData RightStickMoveLeft { get; private set; }
	[field: SerializeField] public GlyphData RightStickMoveRight { get; private set; }

	/// <summary>
	/// Shoulders pair with Steam's bumper origins, and triggers with both click and pull origins.
	/// </summary>
	[field: SerializeField] public GlyphData LeftShoulder { get; private set; }
	[field: SerializeField] public GlyphData RightShoulder { get; private set; }
	[field: SerializeField] public GlyphData LeftTrigger { get; private set; }
	[field: SerializeField] public GlyphData RightTrigger { get; private set; }

	/// <summary>
	/// LeftMenu pairs with 360 Back and One View, and RightMenu with 360 Start and One Menu.
	/// </summary>
	[field: SerializeField] public GlyphData LeftMenu { get; private set; }
	[field: SerializeField] public GlyphData RightMenu { get; private set; }

	/// <summary>
	/// A fresh array is allocated on each call, so callers can store or change it freely; this
	/// method uses the whole pad's move origin, not one direction.
	/// </summary>
	public EInputActionOrigin[] GetSteamDPadOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_DPad_Move, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_DPad_Move };
	}

	/// <summary>
	/// D-pad directions follow Steam's compass names, with North pairing with DpadUp and South with
	/// DpadDown.
	/// </summary>
	public EInputActionOrigin[] GetSteamDPadNorthButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_DPad_North, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_DPad_North };
	}

	public EInputActionOrigin[] GetSteamDPadSouthButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_DPad_South, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_DPad_South };
	}

	/// <summary>
	/// East pairs with DpadRight and West with DpadLeft.
	/// </summary>
	public EInputActionOrigin[] GetSteamDPadEastButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_DPad_East, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_DPad_East };
	}

	public EInputActionOrigin[] GetSteamDPadWestButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_DPad_West, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_DPad_West };
	}

	public EInputActionOrigin[] GetSteamSouthButtonOrigins()
	{
		// A is the bottom face button, so it is returned for ButtonSouth.
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_A, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_A };
	}

	public EInputActionOrigin[] GetSteamNorthButtonOrigins()
	{
		// Y is the top face button and pairs with ButtonNorth.
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_Y, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_Y };
	}

	public EInputActionOrigin[] GetSteamWestButtonOrigins()
	{
		// The X origin here is the left face button, unlike the PlayStation set, where Steam's X
		// origin is the bottom one.
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_X, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_X };
	}

	public EInputActionOrigin[] GetSteamEastButtonOrigins()
	{
		// B is the right face button and pairs with ButtonEast.
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_B, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_B };
	}

	/// <summary>
	/// The move origin covers the left stick as one analog input, apart from its click and
	/// direction origins.
	/// </summary>
	public EInputActionOrigin[] GetSteamLeftStickOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_LeftStick_Move, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_LeftStick_Move };
	}

	public EInputActionOrigin[] GetSteamLeftStickPressOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_LeftStick_Click, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_LeftStick_Click };
	}

	/// <summary>
	/// Stick direction origins treat the stick as a D-pad; MoveUp pairs with DPadNorth and MoveDown
	/// with DPadSouth.
	/// </summary>
	public EInputActionOrigin[] GetSteamLeftStickMoveUpButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_LeftStick_DPadNorth, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_LeftStick_DPadNorth };
	}

	public EInputActionOrigin[] GetSteamLeftStickMoveDownButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_LeftStick_DPadSouth, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_LeftStick_DPadSouth };
	}

	/// <summary>
	/// MoveLeft pairs with DPadWest and MoveRight with DPadEast.
	/// </summary>
	public EInputActionOrigin[] GetSteamLeftStickMoveLeftButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_LeftStick_DPadWest, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_LeftStick_DPadWest };
	}

	public EInputActionOrigin[] GetSteamLeftStickMoveRightButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_LeftStick_DPadEast, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_LeftStick_DPadEast };
	}

	/// <summary>
	/// Mirrors the left-stick methods with the right stick's origins.
	/// </summary>
	public EInputActionOrigin[] GetSteamRightStickOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_RightStick_Move, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_RightStick_Move };
	}

	public EInputActionOrigin[] GetSteamRightStickPressOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_RightStick_Click, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_RightStick_Click };
	}

	public EInputActionOrigin[] GetSteamRightStickMoveUpButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_RightStick_DPadNorth, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_RightStick_DPadNorth };
	}

	public EInputActionOrigin[] GetSteamRightStickMoveDownButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_RightStick_DPadSouth, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_RightStick_DPadSouth };
	}

	public EInputActionOrigin[] GetSteamRightStickMoveLeftButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_RightStick_DPadWest, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_RightStick_DPadWest };
	}

	public EInputActionOrigin[] GetSteamRightStickMoveRightButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_RightStick_DPadEast, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_RightStick_DPadEast };
	}

	/// <summary>
	/// Steam calls the shoulder buttons bumpers.
	/// </summary>
	public EInputActionOrigin[] GetSteamLeftShoulderButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_LeftBumper, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_LeftBumper };
	}

	public EInputActionOrigin[] GetSteamRightShoulderButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_RightBumper, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_RightBumper };
	}

	public EInputActionOrigin[] GetSteamLeftTriggerButtonOrigins()
	{
		// Four origins are listed, click then pull for the Xbox 360 and then for the Xbox One, so
		// either the digital or the analog report of the trigger is covered.
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_LeftTrigger_Click, EInputActionOrigin.k_EInputActionOrigin_XBox360_LeftTrigger_Pull, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_LeftTrigger_Click, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_LeftTrigger_Pull };
	}

	public EInputActionOrigin[] GetSteamRightTriggerButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_RightTrigger_Click, EInputActionOrigin.k_EInputActionOrigin_XBox360_RightTrigger_Pull, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_RightTrigger_Click, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_RightTrigger_Pull };
	}

	public EInputActionOrigin[] GetSteamLeftMenuButtonOrigins()
	{
		// The same left-hand menu button is named Back on the Xbox 360 and View on the Xbox One.
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_Back, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_View };
	}

	public EInputActionOrigin[] GetSteamRightMenuButtonOrigins()
	{
		// The right-hand menu button is named Start on the Xbox 360 and Menu on the Xbox One.
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_XBox360_Start, EInputActionOrigin.k_EInputActionOrigin_XBoxOne_Menu };
	}
}
