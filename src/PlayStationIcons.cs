/*
 * Supplies PlayStation glyphs together with the Steam Input action origins that belong to each of
 * them. The glyphs are assigned in the inspector and are read-only to code. Each
 * GetSteam...Origins method returns the origins for the control its same-named property depicts,
 * with PS4 origins listed before PS5 ones. Directions follow Steam's compass names, so Up, Down,
 * Left and Right pair with North, South, West and East.
 */
using Steamworks;
using UnityEngine;

[CreateAssetMenu(menuName = "Input/UI/PlayStationIcons")]
public class PlayStationIcons : GamepadIcons, ICommonGamepadIcons
{
	/// <summary>
	/// Constant for this asset type; the Xbox set reports Xbox instead.
	/// </summary>
	public GamepadType GamepadType => GamepadType.PlayStation;

	/// <summary>
	/// The field-targeted SerializeField stores the auto-property's backing field in the asset, so
	/// values come from the inspector while the setter stays private.
	/// </summary>
	[field: SerializeField] public GlyphData Dpad { get; private set; }
	[field: SerializeField] public GlyphData DpadUp { get; private set; }
	[field: SerializeField] public GlyphData DpadDown { get; private set; }
	[field: SerializeField] public GlyphData DpadLeft { get; private set; }
	[field: SerializeField] public GlyphData DpadRight { get; private set; }

	/// <summary>
	/// Face buttons are named by position, not symbol: North is Triangle, South is X, East is
	/// Circle and West is Square, as the origin methods below pair them.
	/// </summary>
	[field: SerializeField] public GlyphData ButtonNorth { get; private set; }
	[field: SerializeField] public GlyphData ButtonSouth { get; private set; }
	[field: SerializeField] public GlyphData ButtonEast { get; private set; }
	[field: SerializeField] public GlyphData ButtonWest { get; private set; }

	[field: SerializeField] public GlyphData LeftStick { get; private set; }
	[field: SerializeField] public GlyphData LeftStickPress { get; private set; }
	/// <summary>
	/// Each stick has four direction glyphs, paired with Steam's origins that treat the stick as a
	/// D-pad.
	/// </summary>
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
	/// Shoulders pair with Steam's bumper origins, and triggers pair with both their click and pull
	/// origins.
	/// </summary>
	[field: SerializeField] public GlyphData LeftShoulder { get; private set; }
	[field: SerializeField] public GlyphData RightShoulder { get; private set; }
	[field: SerializeField] public GlyphData LeftTrigger { get; private set; }
	[field: SerializeField] public GlyphData RightTrigger { get; private set; }

	/// <summary>
	/// LeftMenu pairs with PS4 Share and PS5 Create, and RightMenu with PS4 Options and PS5 Option.
	/// </summary>
	[field: SerializeField] public GlyphData LeftMenu { get; private set; }
	[field: SerializeField] public GlyphData RightMenu { get; private set; }

	/// <summary>
	/// Every origin method builds a new array on each call, so a caller may keep or change the
	/// result without touching later results; this one uses the whole pad's move origin rather than
	/// a single direction.
	/// </summary>
	public EInputActionOrigin[] GetSteamDPadOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_DPad_Move, EInputActionOrigin.k_EInputActionOrigin_PS5_DPad_Move };
	}

	/// <summary>
	/// The four D-pad directions pair North with DpadUp, South with DpadDown, East with DpadRight
	/// and West with DpadLeft.
	/// </summary>
	public EInputActionOrigin[] GetSteamDPadNorthButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_DPad_North, EInputActionOrigin.k_EInputActionOrigin_PS5_DPad_North };
	}

	public EInputActionOrigin[] GetSteamDPadSouthButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_DPad_South, EInputActionOrigin.k_EInputActionOrigin_PS5_DPad_South };
	}

	public EInputActionOrigin[] GetSteamDPadEastButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_DPad_East, EInputActionOrigin.k_EInputActionOrigin_PS5_DPad_East };
	}

	public EInputActionOrigin[] GetSteamDPadWestButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_DPad_West, EInputActionOrigin.k_EInputActionOrigin_PS5_DPad_West };
	}

	public EInputActionOrigin[] GetSteamSouthButtonOrigins()
	{
		// Steam's PS X origin is the bottom face button, which is why it is returned for
		// ButtonSouth.
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_X, EInputActionOrigin.k_EInputActionOrigin_PS5_X };
	}

	public EInputActionOrigin[] GetSteamNorthButtonOrigins()
	{
		// Triangle, the top face button, pairs with ButtonNorth.
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_Triangle, EInputActionOrigin.k_EInputActionOrigin_PS5_Triangle };
	}

	public EInputActionOrigin[] GetSteamWestButtonOrigins()
	{
		// Square sits on the left of the face buttons and so pairs with ButtonWest.
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_Square, EInputActionOrigin.k_EInputActionOrigin_PS5_Square };
	}

	public EInputActionOrigin[] GetSteamEastButtonOrigins()
	{
		// Circle sits on the right and so pairs with ButtonEast.
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_Circle, EInputActionOrigin.k_EInputActionOrigin_PS5_Circle };
	}

	/// <summary>
	/// Move origins cover the stick as a whole, separate from its click and its per-direction
	/// origins.
	/// </summary>
	public EInputActionOrigin[] GetSteamLeftStickOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_LeftStick_Move, EInputActionOrigin.k_EInputActionOrigin_PS5_LeftStick_Move };
	}

	public EInputActionOrigin[] GetSteamLeftStickPressOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_LeftStick_Click, EInputActionOrigin.k_EInputActionOrigin_PS5_LeftStick_Click };
	}

	/// <summary>
	/// Stick directions use Steam's stick-as-D-pad origins, so LeftStickMoveUp pairs with
	/// LeftStick_DPadNorth.
	/// </summary>
	public EInputActionOrigin[] GetSteamLeftStickMoveUpButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_LeftStick_DPadNorth, EInputActionOrigin.k_EInputActionOrigin_PS5_LeftStick_DPadNorth };
	}

	public EInputActionOrigin[] GetSteamLeftStickMoveDownButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_LeftStick_DPadSouth, EInputActionOrigin.k_EInputActionOrigin_PS5_LeftStick_DPadSouth };
	}

	public EInputActionOrigin[] GetSteamLeftStickMoveLeftButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_LeftStick_DPadWest, EInputActionOrigin.k_EInputActionOrigin_PS5_LeftStick_DPadWest };
	}

	public EInputActionOrigin[] GetSteamLeftStickMoveRightButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_LeftStick_DPadEast, EInputActionOrigin.k_EInputActionOrigin_PS5_LeftStick_DPadEast };
	}

	/// <summary>
	/// Mirrors the left-stick methods with the right stick's origins.
	/// </summary>
	public EInputActionOrigin[] GetSteamRightStickOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_RightStick_Move, EInputActionOrigin.k_EInputActionOrigin_PS5_RightStick_Move };
	}

	public EInputActionOrigin[] GetSteamRightStickPressOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_RightStick_Click, EInputActionOrigin.k_EInputActionOrigin_PS5_RightStick_Click };
	}

	public EInputActionOrigin[] GetSteamRightStickMoveUpButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_RightStick_DPadNorth, EInputActionOrigin.k_EInputActionOrigin_PS5_RightStick_DPadNorth };
	}

	public EInputActionOrigin[] GetSteamRightStickMoveDownButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_RightStick_DPadSouth, EInputActionOrigin.k_EInputActionOrigin_PS5_RightStick_DPadSouth };
	}

	public EInputActionOrigin[] GetSteamRightStickMoveLeftButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_RightStick_DPadWest, EInputActionOrigin.k_EInputActionOrigin_PS5_RightStick_DPadWest };
	}

	public EInputActionOrigin[] GetSteamRightStickMoveRightButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_RightStick_DPadEast, EInputActionOrigin.k_EInputActionOrigin_PS5_RightStick_DPadEast };
	}

	/// <summary>
	/// Steam names the shoulder buttons bumpers.
	/// </summary>
	public EInputActionOrigin[] GetSteamLeftShoulderButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_LeftBumper, EInputActionOrigin.k_EInputActionOrigin_PS5_LeftBumper };
	}

	public EInputActionOrigin[] GetSteamRightShoulderButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_RightBumper, EInputActionOrigin.k_EInputActionOrigin_PS5_RightBumper };
	}

	public EInputActionOrigin[] GetSteamLeftTriggerButtonOrigins()
	{
		// Triggers list four origins, click then pull for PS4 and then for PS5, so both the
		// digital click and the analog pull of either controller are covered.
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_LeftTrigger_Click, EInputActionOrigin.k_EInputActionOrigin_PS4_LeftTrigger_Pull, EInputActionOrigin.k_EInputActionOrigin_PS5_LeftTrigger_Click, EInputActionOrigin.k_EInputActionOrigin_PS5_LeftTrigger_Pull };
	}

	public EInputActionOrigin[] GetSteamRightTriggerButtonOrigins()
	{
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_RightTrigger_Click, EInputActionOrigin.k_EInputActionOrigin_PS4_RightTrigger_Pull, EInputActionOrigin.k_EInputActionOrigin_PS5_RightTrigger_Click, EInputActionOrigin.k_EInputActionOrigin_PS5_RightTrigger_Pull };
	}

	public EInputActionOrigin[] GetSteamLeftMenuButtonOrigins()
	{
		// In Steam's enum, the PS5 counterpart of PS4 Share is named Create.
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_Share, EInputActionOrigin.k_EInputActionOrigin_PS5_Create };
	}

	public EInputActionOrigin[] GetSteamRightMenuButtonOrigins()
	{
		// Steam spells the PS5 origin Option, singular, beside PS4 Options.
		return new EInputActionOrigin[] { EInputActionOrigin.k_EInputActionOrigin_PS4_Options, EInputActionOrigin.k_EInputActionOrigin_PS5_Option };
	}
}
