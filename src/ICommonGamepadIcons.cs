/*
 * Describes one controller family's icon set for Steam Input. The GamepadType property names the
 * family, and a GlyphData property covers each standard control: d-pad, face buttons, both sticks,
 * shoulders, triggers and two menu buttons. Each glyph property is paired with a same-named method
 * that returns Steamworks EInputActionOrigin values, so a Steam origin can be matched to the glyph
 * of the control it belongs to.
 */
using Steamworks;
using UnityEngine;

public interface ICommonGamepadIcons
{
    /// <summary>
    /// Read-only here, so callers can learn which family an icon set describes but cannot change
    /// it.
    /// </summary>
    public GamepadType GamepadType { get; }

    #region XBOX_Glyphs

    public GlyphData Dpad { get; }
    public GlyphData DpadUp { get; }
    public GlyphData DpadDown { get; }
    public GlyphData DpadLeft { get; }
    public GlyphData DpadRight { get; }

    /// <summary>
    /// Face buttons are named by compass position, not by any printed letter, so one name works
    /// across controller families.
    /// </summary>
    public GlyphData ButtonNorth { get; }
    public GlyphData ButtonSouth { get; }
    public GlyphData ButtonEast { get; }
    public GlyphData ButtonWest { get; }

    public GlyphData LeftStick { get; }
    public GlyphData LeftStickPress { get; }
    public GlyphData LeftStickMoveUp { get; }
    public GlyphData LeftStickMoveDown { get; }
    public GlyphData LeftStickMoveLeft { get; }
    public GlyphData LeftStickMoveRight { get; }

    public GlyphData RightStick { get; }
    public GlyphData RightStickPress { get; }
    public GlyphData RightStickMoveUp { get; }
    public GlyphData RightStickMoveDown { get; }
    public GlyphData RightStickMoveLeft { get; }
    public GlyphData RightStickMoveRight { get; }


    public GlyphData LeftShoulder { get; }
    public GlyphData RightShoulder { get; }

    public GlyphData LeftTrigger { get; }
    public GlyphData RightTrigger { get; }


    public GlyphData LeftMenu { get; }
    public GlyphData RightMenu { get; }

    #endregion

    #region Steam_GamepadButtons

    /// <summary>
    /// Each method returns an array, so one logical control can match several Steam origins.
    /// </summary>
    EInputActionOrigin[] GetSteamDPadOrigins();
    /// <summary>
    /// D-pad directions are North/South/East/West here but Up/Down/Left/Right on the glyphs; for
    /// example, DpadUp pairs with GetSteamDPadNorthButtonOrigins.
    /// </summary>
    EInputActionOrigin[] GetSteamDPadNorthButtonOrigins();
    EInputActionOrigin[] GetSteamDPadSouthButtonOrigins();
    EInputActionOrigin[] GetSteamDPadEastButtonOrigins();
    EInputActionOrigin[] GetSteamDPadWestButtonOrigins();

    EInputActionOrigin[] GetSteamSouthButtonOrigins();
    EInputActionOrigin[] GetSteamNorthButtonOrigins();
    EInputActionOrigin[] GetSteamWestButtonOrigins();
    EInputActionOrigin[] GetSteamEastButtonOrigins();

    EInputActionOrigin[] GetSteamLeftStickOrigins();
    EInputActionOrigin[] GetSteamLeftStickPressOrigins();
    /// <summary>
    /// Stick movement keeps the Up/Down/Left/Right names of the matching glyph properties.
    /// </summary>
    EInputActionOrigin[] GetSteamLeftStickMoveUpButtonOrigins();
    EInputActionOrigin[] GetSteamLeftStickMoveDownButtonOrigins();
    EInputActionOrigin[] GetSteamLeftStickMoveLeftButtonOrigins();
    EInputActionOrigin[] GetSteamLeftStickMoveRightButtonOrigins();

    EInputActionOrigin[] GetSteamRightStickOrigins();
    EInputActionOrigin[] GetSteamRightStickPressOrigins();
    EInputActionOrigin[] GetSteamRightStickMoveUpButtonOrigins();
    EInputActionOrigin[] GetSteamRightStickMoveDownButtonOrigins();
    EInputActionOrigin[] GetSteamRightStickMoveLeftButtonOrigins();
    EInputActionOrigin[] GetSteamRightStickMoveRightButtonOrigins();

    EInputActionOrigin[] GetSteamLeftShoulderButtonOrigins();
    EInputActionOrigin[] GetSteamRightShoulderButtonOrigins();

    EInputActionOrigin[] GetSteamLeftTriggerButtonOrigins();
    EInputActionOrigin[] GetSteamRightTriggerButtonOrigins();

    EInputActionOrigin[] GetSteamLeftMenuButtonOrigins();
    EInputActionOrigin[] GetSteamRightMenuButtonOrigins();

    #endregion
}
