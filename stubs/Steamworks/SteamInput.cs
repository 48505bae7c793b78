// Stand-in for Steamworks.NET's SteamInput: the Steam Input API as it answers with Steam absent. No
// controller is connected, every handle is the empty one, every action reads inactive and unpressed,
// and no origin, glyph or layer is ever reported; calls that would act on a controller do nothing.
namespace Steamworks
{
    public static class SteamInput
    {
        /// <summary>
        /// Always false here, as when Steam Input fails to start; the real call returns true once
        /// Steam Input is running.
        /// </summary>
        public static bool Init(bool bExplicitlyCallRunFrame)
        {
            return false;
        }

        public static void RunFrame(bool bReservedValue = true)
        {
        }

        /// <summary>
        /// Leaves handlesOut untouched and returns 0, whereas the real call writes up to
        /// STEAM_INPUT_MAX_COUNT connected handles into it and returns how many it wrote.
        /// </summary>
        public static int GetConnectedControllers(InputHandle_t[] handlesOut)
        {
            return 0;
        }

        public static ESteamInputType GetInputTypeForHandle(InputHandle_t inputHandle)
        {
            return default;
        }

        public static InputActionSetHandle_t GetActionSetHandle(string pszActionSetName)
        {
            return default;
        }

        public static void ActivateActionSet(InputHandle_t inputHandle, InputActionSetHandle_t actionSetHandle)
        {
        }

        public static InputActionSetHandle_t GetCurrentActionSet(InputHandle_t inputHandle)
        {
            return default;
        }

        public static void ActivateActionSetLayer(InputHandle_t inputHandle, InputActionSetHandle_t actionSetLayerHandle)
        {
        }

        public static void DeactivateActionSetLayer(InputHandle_t inputHandle, InputActionSetHandle_t actionSetLayerHandle)
        {
        }

        public static void DeactivateAllActionSetLayers(InputHandle_t inputHandle)
        {
        }

        public static int GetActiveActionSetLayers(InputHandle_t inputHandle, InputActionSetHandle_t[] handlesOut)
        {
            return 0;
        }

        public static InputDigitalActionHandle_t GetDigitalActionHandle(string pszActionName)
        {
            return default;
        }

        public static InputDigitalActionData_t GetDigitalActionData(InputHandle_t inputHandle, InputDigitalActionHandle_t digitalActionHandle)
        {
            return default;
        }

        public static int GetDigitalActionOrigins(InputHandle_t inputHandle, InputActionSetHandle_t actionSetHandle, InputDigitalActionHandle_t digitalActionHandle, EInputActionOrigin[] originsOut)
        {
            return 0;
        }

        public static InputAnalogActionHandle_t GetAnalogActionHandle(string pszActionName)
        {
            return default;
        }

        public static InputAnalogActionData_t GetAnalogActionData(InputHandle_t inputHandle, InputAnalogActionHandle_t analogActionHandle)
        {
            return default;
        }

        public static int GetAnalogActionOrigins(InputHandle_t inputHandle, InputActionSetHandle_t actionSetHandle, InputAnalogActionHandle_t analogActionHandle, EInputActionOrigin[] originsOut)
        {
            return 0;
        }

        public static EInputActionOrigin TranslateActionOrigin(ESteamInputType eDestinationInputType, EInputActionOrigin eSourceOrigin)
        {
            return EInputActionOrigin.k_EInputActionOrigin_None;
        }

        public static string GetGlyphForActionOrigin_Legacy(EInputActionOrigin eOrigin)
        {
            return null;
        }

        public static void TriggerVibration(InputHandle_t inputHandle, ushort usLeftSpeed, ushort usRightSpeed)
        {
        }

        public static bool ShowBindingPanel(InputHandle_t inputHandle)
        {
            return false;
        }
    }
}
