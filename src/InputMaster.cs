/*
 * Builds the game's input actions from an embedded JSON description and hands them out through
 * typed accessors. The constructor parses the JSON into a private asset, then looks up each action
 * map and action by name once and keeps the results in readonly fields. The PlayerActions,
 * MenuActions and DebugActions structs only read those fields back through the owning instance.
 * Enabling, disabling, the binding mask, lookup by name and enumeration are all forwarded to the
 * asset, so they act on every map at once, while each struct's Enable acts on its own map only.
 * Nothing here reads input; callers take the InputAction objects and read or subscribe to them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;

/// <summary>
/// The actions of the game's input actions asset, in the shape Unity's Input System generates for it:
/// one wrapper per action map (Player, Menu, Debug) with a property per action. Each instance reads the
/// asset from the JSON below, so several instances hold independent actions. Bindings belong to the
/// control-scheme groups "Keyboard&amp;Mouse" and "Gamepad"; the binding mask set through
/// <see cref="bindingMask"/> picks one of them. Binding overrides are saved and loaded with the
/// Input System's SaveBindingOverridesAsJson and LoadBindingOverridesFromJson, which match them by
/// the binding ids below.
/// </summary>
public class InputMaster : IInputActionCollection
{
    /// <summary>
    /// Created once per instance and never replaced; every map, action and cached field below, and
    /// the binding mask, belong to this one asset.
    /// </summary>
    private readonly InputActionAsset asset;

    /// <summary>
    /// Parses the JSON and resolves all 35 actions with throwIfNotFound. A map or action renamed in
    /// the JSON but not in the lookups below therefore throws here, at construction, instead of
    /// leaving a null field that would fail later on first use.
    /// </summary>
    public InputMaster()
    {
        // The JSON is parsed on every construction. The Menu direction buttons name the
        // interaction RepeatOnHold, which is not one of the Input System's built-in interactions,
        // so those four actions rely on an interaction registered under that name. The three
        // composite bindings carry no group themselves; only their parts do. Changing any binding
        // id orphans overrides saved under the old id.
        asset = InputActionAsset.FromJson(@"{
    ""name"": ""InputMaster"",
    ""maps"": [
        {
            ""name"": ""Player"",
            ""actions"": [
                {""name"": ""Move"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"", ""interactions"": """"},
                {""name"": ""Dash"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""Block"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""Attack"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""ChannelAttack"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""Kick"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""ShootAttack"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""Throw"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""Interact"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""RetryChallenge"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""Motor_Left"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""Motor_Middle"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""Motor_Right"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""Motor_Jump"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""Motor_ShootLeft"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""Motor_ShootRight"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"}
            ],
            ""bindings"": [
                {""name"": """", ""id"": ""3ca22ece-7b1c-5b0c-a44d-b20a556ef397"", ""path"": ""<Gamepad>/leftStick"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Move"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": ""WASD"", ""id"": ""3bc7aaa7-5e3c-5955-a9f4-3ef64fbc9fa5"", ""path"": ""2DVector"", ""interactions"": """", ""groups"": """", ""action"": ""Move"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""up"", ""id"": ""cfd08779-f500-5554-abe2-92742dff560c"", ""path"": ""<Keyboard>/w"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Move"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""down"", ""id"": ""b4fb1f7d-2290-5ebc-a977-c043eddc11fb"", ""path"": ""<Keyboard>/s"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Move"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""left"", ""id"": ""6b72fca9-a20c-5a4e-8f73-abdb6b99c5fe"", ""path"": ""<Keyboard>/a"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Move"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""right"", ""id"": ""a050d900-9f3f-5bac-b714-b5e5fd4b8c1f"", ""path"": ""<Keyboard>/d"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Move"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": """", ""id"": ""8f6a547b-e75e-56d0-a11a-7d09a63e0e54"", ""path"": ""<Gamepad>/buttonSouth"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Dash"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""ccd3968f-ea35-5926-b9ac-695721fd8a49"", ""path"": ""<Keyboard>/space"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Dash"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""9e9ff6e0-23a5-5f65-a67c-204a115e990f"", ""path"": ""<Gamepad>/leftShoulder"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Block"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""204178f1-3496-5c45-8600-2a1f4d84673a"", ""path"": ""<Mouse>/rightButton"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Block"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""2ca99e9b-7fe6-54fb-a606-911167ca005d"", ""path"": ""<Gamepad>/buttonWest"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Attack"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""b5e2b911-9283-57cc-8f62-66463341b23f"", ""path"": ""<Mouse>/leftButton"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Attack"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""f9ef019f-58ef-5e46-ac7d-bf043998ae9e"", ""path"": ""<Gamepad>/rightTrigger"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""ChannelAttack"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""9e02762a-bccf-5753-aa5d-bb378d77ce59"", ""path"": ""<Keyboard>/leftShift"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""ChannelAttack"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""0c543158-cec1-52c5-ae8c-8ee390c027e4"", ""path"": ""<Gamepad>/buttonEast"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Kick"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""273e796f-0d6d-5a5b-8a77-0182d3ca0bb4"", ""path"": ""<Keyboard>/e"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Kick"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""5cf243b1-673a-5029-97b1-339d04907fc4"", ""path"": ""<Gamepad>/rightShoulder"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""ShootAttack"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""5e1c7e1d-1f17-5596-9189-e0d17723effc"", ""path"": ""<Keyboard>/q"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""ShootAttack"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""d78412bf-5b3f-521e-9f02-01a6ebc2e0f6"", ""path"": ""<Gamepad>/leftTrigger"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Throw"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""2527a1de-f0e6-56ba-a410-f9a3ab458f2f"", ""path"": ""<Keyboard>/g"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Throw"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""0a478260-a84d-57b9-acf7-e03b88ef4dc8"", ""path"": ""<Gamepad>/buttonNorth"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Interact"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""06ad7f87-6f97-5fc5-8ece-4e2df9462b68"", ""path"": ""<Keyboard>/f"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Interact"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""f144b11a-d96c-54d5-9cf8-9d0ed6f16af3"", ""path"": ""<Gamepad>/select"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""RetryChallenge"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""02fe5fa9-5701-59ff-adcd-e0befca5be27"", ""path"": ""<Keyboard>/r"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""RetryChallenge"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""21e7d1c8-f361-5819-bf3c-42db5ecb608a"", ""path"": ""<Gamepad>/dpad/left"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Motor_Left"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""398d2e0f-d35e-5004-807c-2f5d32781f56"", ""path"": ""<Gamepad>/leftStick/left"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Motor_Left"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""5d531711-096a-561b-9a9f-13159bdf97f3"", ""path"": ""<Keyboard>/a"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Motor_Left"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""46e478d2-4e5c-5292-9719-9b961739a757"", ""path"": ""<Keyboard>/leftArrow"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Motor_Left"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""1fa4374f-0394-5064-b3a6-aff62acf2bf5"", ""path"": ""<Gamepad>/dpad/up"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Motor_Middle"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""4dd1ed1f-60db-5ad8-beb2-8a5a304d7b02"", ""path"": ""<Gamepad>/leftStick/up"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Motor_Middle"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""f04e3794-d977-5d8a-93dc-744bebb8c487"", ""path"": ""<Keyboard>/w"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Motor_Middle"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""f20936df-d0ef-5e7e-820a-704884f56ca6"", ""path"": ""<Keyboard>/upArrow"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Motor_Middle"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""f9539631-f4a2-5b7c-be3b-23fad1c21e70"", ""path"": ""<Gamepad>/dpad/right"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Motor_Right"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""3f66c6c0-5536-53de-bae5-7dacec8bc286"", ""path"": ""<Gamepad>/leftStick/right"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Motor_Right"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""99e1de9f-039c-524f-bafc-91f5ea8e385b"", ""path"": ""<Keyboard>/d"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Motor_Right"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""39fe04cb-3a54-5dda-b55d-84c2605d481f"", ""path"": ""<Keyboard>/rightArrow"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Motor_Right"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""abc49e83-cead-5445-8982-fad8334c31b5"", ""path"": ""<Gamepad>/buttonSouth"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Motor_Jump"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""c52c86eb-beb9-5d8e-87f2-e707795748d0"", ""path"": ""<Keyboard>/space"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Motor_Jump"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""b37d1161-d067-5859-8b4e-95fe04bbe82d"", ""path"": ""<Gamepad>/leftShoulder"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Motor_ShootLeft"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""7db63726-adb9-5e66-bf2d-77b2d81edebf"", ""path"": ""<Mouse>/leftButton"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Motor_ShootLeft"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""3f7635d7-7bff-57b3-b8d7-e3c83ed75e1a"", ""path"": ""<Gamepad>/rightShoulder"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Motor_ShootRight"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""63b47147-0e78-5b8a-b2b4-c1e0a70dc7d5"", ""path"": ""<Mouse>/rightButton"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Motor_ShootRight"", ""isComposite"": false, ""isPartOfComposite"": false}
            ]
        },
        {
            ""name"": ""Menu"",
            ""actions"": [
                {""name"": ""Direction"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"", ""interactions"": """"},
                {""name"": ""SecondaryDirection"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"", ""interactions"": """"},
                {""name"": ""Up"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""RepeatOnHold""},
                {""name"": ""Down"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""RepeatOnHold""},
                {""name"": ""Left"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""RepeatOnHold""},
                {""name"": ""Right"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""RepeatOnHold""},
                {""name"": ""PreviousTab"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""NextTab"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""Select"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""Back"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""Action1"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""Action2"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""NextDialogueLine"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""Pause"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""StartGame"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""Help"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"}
            ],
            ""bindings"": [
                {""name"": """", ""id"": ""8ab954d0-e173-581e-8236-e32518b2a657"", ""path"": ""<Gamepad>/leftStick"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Direction"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": ""IJKL"", ""id"": ""bffa43ed-6fb3-5fb9-a687-28da3f947e80"", ""path"": ""2DVector"", ""interactions"": """", ""groups"": """", ""action"": ""Direction"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""up"", ""id"": ""9bd892fd-ff97-5ea9-bc93-51484059a0a7"", ""path"": ""<Keyboard>/i"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Direction"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""down"", ""id"": ""d4875195-52a6-5c79-aca9-a6ef3da2adbf"", ""path"": ""<Keyboard>/k"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Direction"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""left"", ""id"": ""ff263063-e504-58fb-9d4c-c79943ff5814"", ""path"": ""<Keyboard>/j"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Direction"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""right"", ""id"": ""03612ccd-c35d-5dcc-8387-9a3383d33215"", ""path"": ""<Keyboard>/l"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Direction"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": """", ""id"": ""fe423869-d584-53df-b5a7-408b35412a56"", ""path"": ""<Gamepad>/rightStick"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""SecondaryDirection"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": ""Comma and period"", ""id"": ""bbd91fc2-0a23-5fdc-a34f-85d18dfe854f"", ""path"": ""2DVector"", ""interactions"": """", ""groups"": """", ""action"": ""SecondaryDirection"", ""isComposite"": true, ""isPartOfComposite"": false},
                {""name"": ""left"", ""id"": ""654255db-c914-501e-9cdc-cc3a2f680c75"", ""path"": ""<Keyboard>/comma"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""SecondaryDirection"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": ""right"", ""id"": ""eb2ae014-99d0-5c72-88a7-b058c6c6664f"", ""path"": ""<Keyboard>/period"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""SecondaryDirection"", ""isComposite"": false, ""isPartOfComposite"": true},
                {""name"": """", ""id"": ""c12f0c82-cf30-5f7b-a573-deade8c9ea46"", ""path"": ""<Gamepad>/dpad/up"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Up"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""7b397f40-36c9-5ff8-ad5f-929fa91f4d85"", ""path"": ""<Gamepad>/leftStick/up"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Up"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""d5ff0a51-568b-541c-b16c-3a5f01f7e830"", ""path"": ""<Keyboard>/upArrow"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Up"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""96483e81-43a9-545f-b303-8973e69a9c5b"", ""path"": ""<Keyboard>/w"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Up"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""8dbf239e-d795-518d-9cea-8dbb3251d86b"", ""path"": ""<Gamepad>/dpad/down"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Down"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""cd5bfd51-670f-5362-8ab0-1a5d24845108"", ""path"": ""<Gamepad>/leftStick/down"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Down"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""05b5d55b-bd1d-54be-82e9-2592b15c0ccd"", ""path"": ""<Keyboard>/downArrow"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Down"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""d9f85d29-9f62-53af-9d5f-e18f38d922d0"", ""path"": ""<Keyboard>/s"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Down"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""3abef427-4b2e-54a3-be32-e60f7879a312"", ""path"": ""<Gamepad>/dpad/left"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Left"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""3d910aac-3167-55e6-aeb0-0982237b883b"", ""path"": ""<Gamepad>/leftStick/left"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Left"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""3b015f22-5535-5f90-a6c1-9c8c1ba9f560"", ""path"": ""<Keyboard>/leftArrow"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Left"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""495473c9-b1c5-50f1-97c8-a653b6dbe5e1"", ""path"": ""<Keyboard>/a"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Left"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""6e9c5235-7ab0-563c-b615-e94e172b15eb"", ""path"": ""<Gamepad>/dpad/right"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Right"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""dedf09ad-a81a-5576-ae90-0024bfb222e3"", ""path"": ""<Gamepad>/leftStick/right"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Right"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""27d06430-5965-5348-b4e9-693e9ce52952"", ""path"": ""<Keyboard>/rightArrow"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Right"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""156e3d6c-a42b-5408-a1e2-ca50d13a16ce"", ""path"": ""<Keyboard>/d"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Right"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""6575dee4-dff7-511b-9ba6-8c0c053bba48"", ""path"": ""<Gamepad>/leftShoulder"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""PreviousTab"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""11102da0-ec46-5c13-8ecd-3562a47f134a"", ""path"": ""<Keyboard>/q"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""PreviousTab"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""7d51c092-2aad-587c-8ab0-ea4be5b1601c"", ""path"": ""<Gamepad>/rightShoulder"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""NextTab"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""e66cf300-1465-59b5-91b8-a8dda093a6c5"", ""path"": ""<Keyboard>/e"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""NextTab"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""a1af673d-3958-5e63-91d3-9b0ad4f0a023"", ""path"": ""<Gamepad>/buttonSouth"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Select"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""19497a43-afcf-5fa1-ba0d-0c09b146fced"", ""path"": ""<Keyboard>/enter"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Select"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""c51297d3-747a-5c54-9c7c-fe3714949aa1"", ""path"": ""<Gamepad>/buttonEast"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Back"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""25461e4b-6b8e-59e1-90e0-9145cf4df315"", ""path"": ""<Keyboard>/escape"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Back"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""7ee122ea-2015-58cc-9716-3b8d31e892ea"", ""path"": ""<Gamepad>/buttonWest"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Action1"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""ad472bf3-6ca3-53fe-8ef3-e18ff776f385"", ""path"": ""<Keyboard>/x"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Action1"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""9e5d8786-a58f-5922-a2d5-f8a44da5269f"", ""path"": ""<Gamepad>/buttonNorth"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Action2"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""473ae9d3-697d-5c13-b765-641bcfbc674d"", ""path"": ""<Keyboard>/c"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Action2"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""5b34d989-79ea-592f-9d3e-214c004ede5c"", ""path"": ""<Gamepad>/buttonSouth"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""NextDialogueLine"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""e05d3e7b-550e-52b8-af0b-8e68488b4a06"", ""path"": ""<Keyboard>/space"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""NextDialogueLine"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""a1f01373-b464-5c81-83d4-e91791e9aca6"", ""path"": ""<Keyboard>/enter"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""NextDialogueLine"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""a0352c9a-b442-55f0-be5b-9c98b567b36d"", ""path"": ""<Mouse>/leftButton"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""NextDialogueLine"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""38efd5e0-f4f7-5ffb-87ae-d98f2cdbbb06"", ""path"": ""<Gamepad>/start"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Pause"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""660d3cc6-d698-569c-ad8f-e43d868afa5a"", ""path"": ""<Keyboard>/escape"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Pause"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""a3d7a48d-c57b-5af0-8b05-31846da1a3ad"", ""path"": ""<Gamepad>/start"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""StartGame"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""c0585131-2fe3-5ed8-b7a7-73facef67d38"", ""path"": ""<Keyboard>/space"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""StartGame"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""9fd90f87-05ff-501c-ac44-72f46f32b179"", ""path"": ""<Gamepad>/select"", ""interactions"": """", ""groups"": ""Gamepad"", ""action"": ""Help"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""250d0c11-fddf-5bcd-a6d3-71b9def4f145"", ""path"": ""<Keyboard>/f1"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""Help"", ""isComposite"": false, ""isPartOfComposite"": false}
            ]
        },
        {
            ""name"": ""Debug"",
            ""actions"": [
                {""name"": ""SwitchInteractiveDebugScreen"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""SwitchAnalyticalDebugScreen"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"},
                {""name"": ""InputDelayedAttack"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": """"}
            ],
            ""bindings"": [
                {""name"": """", ""id"": ""0476bdeb-94aa-5271-97c1-b14c33202583"", ""path"": ""<Keyboard>/f3"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""SwitchInteractiveDebugScreen"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""984a3094-0fc5-56ec-b45b-2bc8be5f272b"", ""path"": ""<Keyboard>/f4"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""SwitchAnalyticalDebugScreen"", ""isComposite"": false, ""isPartOfComposite"": false},
                {""name"": """", ""id"": ""16006892-a82c-5130-8a11-ccd16b4885d3"", ""path"": ""<Keyboard>/k"", ""interactions"": """", ""groups"": ""Keyboard&Mouse"", ""action"": ""InputDelayedAttack"", ""isComposite"": false, ""isPartOfComposite"": false}
            ]
        }
    ]
}");
        // Player
        m_Player = asset.FindActionMap("Player", throwIfNotFound: true);
        // Each lookup searches only the Player map just found, so the action names must match that
        // map's entries in the JSON.
        m_Player_Move = m_Player.FindAction("Move", throwIfNotFound: true);
        m_Player_Dash = m_Player.FindAction("Dash", throwIfNotFound: true);
        m_Player_Block = m_Player.FindAction("Block", throwIfNotFound: true);
        m_Player_Attack = m_Player.FindAction("Attack", throwIfNotFound: true);
        m_Player_ChannelAttack = m_Player.FindAction("ChannelAttack", throwIfNotFound: true);
        m_Player_Kick = m_Player.FindAction("Kick", throwIfNotFound: true);
        m_Player_ShootAttack = m_Player.FindAction("ShootAttack", throwIfNotFound: true);
        m_Player_Throw = m_Player.FindAction("Throw", throwIfNotFound: true);
        m_Player_Interact = m_Player.FindAction("Interact", throwIfNotFound: true);
        m_Player_RetryChallenge = m_Player.FindAction("RetryChallenge", throwIfNotFound: true);
        m_Player_Motor_Left = m_Player.FindAction("Motor_Left", throwIfNotFound: true);
        m_Player_Motor_Middle = m_Player.FindAction("Motor_Middle", throwIfNotFound: true);
        m_Player_Motor_Right = m_Player.FindAction("Motor_Right", throwIfNotFound: true);
        m_Player_Motor_Jump = m_Player.FindAction("Motor_Jump", throwIfNotFound: true);
        m_Player_Motor_ShootLeft = m_Player.FindAction("Motor_ShootLeft", throwIfNotFound: true);
        m_Player_Motor_ShootRight = m_Player.FindAction("Motor_ShootRight", throwIfNotFound: true);
        // Menu
        m_Menu = asset.FindActionMap("Menu", throwIfNotFound: true);
        // Menu actions are resolved the same way, inside the Menu map only.
        m_Menu_Direction = m_Menu.FindAction("Direction", throwIfNotFound: true);
        m_Menu_SecondaryDirection = m_Menu.FindAction("SecondaryDirection", throwIfNotFound: true);
        m_Menu_Up = m_Menu.FindAction("Up", throwIfNotFound: true);
        m_Menu_Down = m_Menu.FindAction("Down", throwIfNotFound: true);
        m_Menu_Left = m_Menu.FindAction("Left", throwIfNotFound: true);
        m_Menu_Right = m_Menu.FindAction("Right", throwIfNotFound: true);
        m_Menu_PreviousTab = m_Menu.FindAction("PreviousTab", throwIfNotFound: true);
        m_Menu_NextTab = m_Menu.FindAction("NextTab", throwIfNotFound: true);
        m_Menu_Select = m_Menu.FindAction("Select", throwIfNotFound: true);
        m_Menu_Back = m_Menu.FindAction("Back", throwIfNotFound: true);
        m_Menu_Action1 = m_Menu.FindAction("Action1", throwIfNotFound: true);
        m_Menu_Action2 = m_Menu.FindAction("Action2", throwIfNotFound: true);
        m_Menu_NextDialogueLine = m_Menu.FindAction("NextDialogueLine", throwIfNotFound: true);
        m_Menu_Pause = m_Menu.FindAction("Pause", throwIfNotFound: true);
        m_Menu_StartGame = m_Menu.FindAction("StartGame", throwIfNotFound: true);
        m_Menu_Help = m_Menu.FindAction("Help", throwIfNotFound: true);
        // Debug
        m_Debug = asset.FindActionMap("Debug", throwIfNotFound: true);
        // Debug actions are resolved inside the Debug map only.
        m_Debug_SwitchInteractiveDebugScreen = m_Debug.FindAction("SwitchInteractiveDebugScreen", throwIfNotFound: true);
        m_Debug_SwitchAnalyticalDebugScreen = m_Debug.FindAction("SwitchAnalyticalDebugScreen", throwIfNotFound: true);
        m_Debug_InputDelayedAttack = m_Debug.FindAction("InputDelayedAttack", throwIfNotFound: true);
    }

    /// <summary>
    /// Forwarded to the asset, so it filters every map of this instance and no other. Assigning an
    /// InputBinding whose groups is "Gamepad" leaves only bindings in that group active, so every
    /// keyboard and mouse binding stops responding; assigning null removes the mask and all
    /// bindings apply again.
    /// </summary>
    public InputBinding? bindingMask
    {
        get => asset.bindingMask;
        set => asset.bindingMask = value;
    }

    /// <summary>
    /// Accepts an action name or id. The 35 action names are distinct across the three maps, so a
    /// bare name such as "Back" finds exactly one action. With throwIfNotFound false a miss returns
    /// null.
    /// </summary>
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        return asset.FindAction(actionNameOrId, throwIfNotFound);
    }

    /// <summary>
    /// Walks every action of all three maps: 16 from Player, 16 from Menu and 3 from Debug.
    /// </summary>
    public IEnumerator<InputAction> GetEnumerator()
    {
        return asset.GetEnumerator();
    }

    /// <summary>
    /// The non-generic form IEnumerable requires; it reuses the generic enumerator, so both walk
    /// the same actions.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Enables all three maps at once, Debug included; the struct Enable methods turn on one map at
    /// a time.
    /// </summary>
    public void Enable()
    {
        asset.Enable();
    }

    /// <summary>
    /// Disables all three maps. The struct wrappers offer only Enable, so this is the only shown
    /// way to switch a map off, and it switches off all of them together.
    /// </summary>
    public void Disable()
    {
        asset.Disable();
    }

    // Player
    private readonly InputActionMap m_Player;
    /// <summary>
    /// Set once in the constructor and readonly, so every read through PlayerActions returns the
    /// same InputAction object for the life of this instance.
    /// </summary>
    private readonly InputAction m_Player_Move;
    private readonly InputAction m_Player_Dash;
    private readonly InputAction m_Player_Block;
    private readonly InputAction m_Player_Attack;
    private readonly InputAction m_Player_ChannelAttack;
    private readonly InputAction m_Player_Kick;
    private readonly InputAction m_Player_ShootAttack;
    private readonly InputAction m_Player_Throw;
    private readonly InputAction m_Player_Interact;
    private readonly InputAction m_Player_RetryChallenge;
    private readonly InputAction m_Player_Motor_Left;
    private readonly InputAction m_Player_Motor_Middle;
    private readonly InputAction m_Player_Motor_Right;
    private readonly InputAction m_Player_Motor_Jump;
    private readonly InputAction m_Player_Motor_ShootLeft;
    private readonly InputAction m_Player_Motor_ShootRight;

    /// <summary>
    /// A thin view holding only a reference to the owning InputMaster. Copies are cheap and all
    /// point at the same actions, so enabling through any copy enables the one shared map.
    /// </summary>
    public struct PlayerActions
    {
        private readonly InputMaster m_Wrapper;

        /// <summary>
        /// The wrapper must be non-null: a default(PlayerActions) has a null wrapper, and reading
        /// any of its properties then throws a NullReferenceException.
        /// </summary>
        public PlayerActions(InputMaster wrapper)
        {
            m_Wrapper = wrapper;
        }

        /// <summary>
        /// Value action of type Vector2: the left stick on Gamepad, or the WASD 2DVector composite
        /// on Keyboard&amp;Mouse with W up, S down, A left and D right.
        /// </summary>
        public InputAction @Move => m_Wrapper.m_Player_Move;
        /// <summary>
        /// South face button or Space. Both controls are also bound to Motor_Jump in this map, so
        /// one press reaches both actions while the map is enabled.
        /// </summary>
        public InputAction @Dash => m_Wrapper.m_Player_Dash;
        /// <summary>
        /// Left shoulder or right mouse button. The shoulder also drives Motor_ShootLeft and the
        /// mouse button Motor_ShootRight.
        /// </summary>
        public InputAction @Block => m_Wrapper.m_Player_Block;
        /// <summary>
        /// West face button or left mouse button. The mouse button is also Motor_ShootLeft here and
        /// NextDialogueLine in the Menu map.
        /// </summary>
        public InputAction @Attack => m_Wrapper.m_Player_Attack;
        /// <summary>
        /// Right trigger or Left Shift. Declared as a Button, so the trigger's analog travel is
        /// read as pressed or released at the Input System's press point.
        /// </summary>
        public InputAction @ChannelAttack => m_Wrapper.m_Player_ChannelAttack;
        /// <summary>
        /// East face button or E. In the Menu map E is NextTab and the east button is Back.
        /// </summary>
        public InputAction @Kick => m_Wrapper.m_Player_Kick;
        /// <summary>
        /// Right shoulder or Q. The shoulder also feeds Motor_ShootRight, and in the Menu map these
        /// controls switch tabs: NextTab on the shoulder, PreviousTab on Q.
        /// </summary>
        public InputAction @ShootAttack => m_Wrapper.m_Player_ShootAttack;
        /// <summary>
        /// Left trigger or G, read as a button like ChannelAttack.
        /// </summary>
        public InputAction @Throw => m_Wrapper.m_Player_Throw;
        /// <summary>
        /// North face button or F; the north button is Action2 in the Menu map.
        /// </summary>
        public InputAction @Interact => m_Wrapper.m_Player_Interact;
        /// <summary>
        /// Gamepad select or R; select is also Help in the Menu map.
        /// </summary>
        public InputAction @RetryChallenge => m_Wrapper.m_Player_RetryChallenge;
        /// <summary>
        /// Four bindings: D-pad left, left-stick left, A and Left Arrow. A and the stick also feed
        /// Move, so steering left moves and presses this button at the same time.
        /// </summary>
        public InputAction @Motor_Left => m_Wrapper.m_Player_Motor_Left;
        /// <summary>
        /// D-pad up, left-stick up, W or Up Arrow; W is also Move's up part.
        /// </summary>
        public InputAction @Motor_Middle => m_Wrapper.m_Player_Motor_Middle;
        /// <summary>
        /// D-pad right, left-stick right, D or Right Arrow; D is also Move's right part.
        /// </summary>
        public InputAction @Motor_Right => m_Wrapper.m_Player_Motor_Right;
        /// <summary>
        /// South face button or Space, the same two controls as Dash.
        /// </summary>
        public InputAction @Motor_Jump => m_Wrapper.m_Player_Motor_Jump;
        /// <summary>
        /// Left shoulder or left mouse button, shared with Block and Attack respectively.
        /// </summary>
        public InputAction @Motor_ShootLeft => m_Wrapper.m_Player_Motor_ShootLeft;
        /// <summary>
        /// Right shoulder or right mouse button, shared with ShootAttack and Block respectively.
        /// </summary>
        public InputAction @Motor_ShootRight => m_Wrapper.m_Player_Motor_ShootRight;

        /// <summary>
        /// Enables only the Player map; Menu and Debug keep whatever state they had.
        /// </summary>
        public void Enable()
        {
            m_Wrapper.m_Player.Enable();
        }
    }

    /// <summary>
    /// A new struct on every read, over the same cached actions. The @ prefix is C#'s
    /// verbatim-identifier marker and changes nothing for these names.
    /// </summary>
    public PlayerActions @Player => new PlayerActions(this);

    // Menu
    private readonly InputActionMap m_Menu;
    /// <summary>
    /// Cached like the Player actions and read back only through MenuActions.
    /// </summary>
    private readonly InputAction m_Menu_Direction;
    private readonly InputAction m_Menu_SecondaryDirection;
    private readonly InputAction m_Menu_Up;
    private readonly InputAction m_Menu_Down;
    private readonly InputAction m_Menu_Left;
    private readonly InputAction m_Menu_Right;
    private readonly InputAction m_Menu_PreviousTab;
    private readonly InputAction m_Menu_NextTab;
    private readonly InputAction m_Menu_Select;
    private readonly InputAction m_Menu_Back;
    private readonly InputAction m_Menu_Action1;
    private readonly InputAction m_Menu_Action2;
    private readonly InputAction m_Menu_NextDialogueLine;
    private readonly InputAction m_Menu_Pause;
    private readonly InputAction m_Menu_StartGame;
    private readonly InputAction m_Menu_Help;

    /// <summary>
    /// Same shape as PlayerActions, over the Menu map; a default instance likewise has a null
    /// wrapper.
    /// </summary>
    public struct MenuActions
    {
        private readonly InputMaster m_Wrapper;

        public MenuActions(InputMaster wrapper)
        {
            m_Wrapper = wrapper;
        }

        public InputAction @Direction => m_Wrapper.m_Menu_Direction;
        /// <summary>
        /// Right stick, or a 2DVector composite with only left and right parts on Comma and Period.
        /// From the keyboard its y therefore stays 0 while x is -1, 0 or 1.
        /// </summary>
        public InputAction @SecondaryDirection => m_Wrapper.m_Menu_SecondaryDirection;
        /// <summary>
        /// D-pad up, left-stick up, Up Arrow or W, with the RepeatOnHold interaction that Down,
        /// Left and Right also use.
        /// </summary>
        public InputAction @Up => m_Wrapper.m_Menu_Up;
        /// <summary>
        /// D-pad down, left-stick down, Down Arrow or S.
        /// </summary>
        public InputAction @Down => m_Wrapper.m_Menu_Down;
        /// <summary>
        /// D-pad left, left-stick left, Left Arrow or A.
        /// </summary>
        public InputAction @Left => m_Wrapper.m_Menu_Left;
        /// <summary>
        /// D-pad right, left-stick right, Right Arrow or D.
        /// </summary>
        public InputAction @Right => m_Wrapper.m_Menu_Right;
        /// <summary>
        /// Left shoulder or Q.
        /// </summary>
        public InputAction @PreviousTab => m_Wrapper.m_Menu_PreviousTab;
        /// <summary>
        /// Right shoulder or E.
        /// </summary>
        public InputAction @NextTab => m_Wrapper.m_Menu_NextTab;
        /// <summary>
        /// South face button or Enter; both also advance dialogue through NextDialogueLine.
        /// </summary>
        public InputAction @Select => m_Wrapper.m_Menu_Select;
        /// <summary>
        /// East face button or Escape. Escape is also Pause, so with this map enabled one Escape
        /// press reaches both actions.
        /// </summary>
        public InputAction @Back => m_Wrapper.m_Menu_Back;
        /// <summary>
        /// West face button or X.
        /// </summary>
        public InputAction @Action1 => m_Wrapper.m_Menu_Action1;
        /// <summary>
        /// North face button or C.
        /// </summary>
        public InputAction @Action2 => m_Wrapper.m_Menu_Action2;
        /// <summary>
        /// Four bindings: south face button, Space, Enter and left mouse button. Select's controls
        /// and the Player map's Dash and Attack controls therefore advance dialogue too.
        /// </summary>
        public InputAction @NextDialogueLine => m_Wrapper.m_Menu_NextDialogueLine;
        /// <summary>
        /// Start or Escape.
        /// </summary>
        public InputAction @Pause => m_Wrapper.m_Menu_Pause;
        /// <summary>
        /// Start or Space; Start is shared with Pause, so one press reaches both while the map is
        /// enabled.
        /// </summary>
        public InputAction @StartGame => m_Wrapper.m_Menu_StartGame;
        /// <summary>
        /// Gamepad select or F1.
        /// </summary>
        public InputAction @Help => m_Wrapper.m_Menu_Help;

        /// <summary>
        /// Enables only the Menu map. If the Player map is also enabled, shared controls such as
        /// Space and the south button reach actions in both maps.
        /// </summary>
        public void Enable()
        {
            m_Wrapper.m_Menu.Enable();
        }
    }

    /// <summary>
    /// A fresh view on every read, over the same cached Menu actions.
    /// </summary>
    public MenuActions @Menu => new MenuActions(this);

    // Debug
    private readonly InputActionMap m_Debug;
    /// <summary>
    /// The Debug actions have keyboard bindings only, all in the Keyboard&amp;Mouse group.
    /// </summary>
    private readonly InputAction m_Debug_SwitchInteractiveDebugScreen;
    private readonly InputAction m_Debug_SwitchAnalyticalDebugScreen;
    private readonly InputAction m_Debug_InputDelayedAttack;

    /// <summary>
    /// Same shape as PlayerActions, over the Debug map.
    /// </summary>
    public struct DebugActions
    {
        private readonly InputMaster m_Wrapper;

        public DebugActions(InputMaster wrapper)
        {
            m_Wrapper = wrapper;
        }

        /// <summary>
        /// F3 only, in the Keyboard&amp;Mouse group, so a Gamepad binding mask leaves it with no
        /// active binding.
        /// </summary>
        public InputAction @SwitchInteractiveDebugScreen => m_Wrapper.m_Debug_SwitchInteractiveDebugScreen;
        /// <summary>
        /// F4 only, in the Keyboard&amp;Mouse group.
        /// </summary>
        public InputAction @SwitchAnalyticalDebugScreen => m_Wrapper.m_Debug_SwitchAnalyticalDebugScreen;
        /// <summary>
        /// K only; K is also the down part of the Menu map's IJKL composite.
        /// </summary>
        public InputAction @InputDelayedAttack => m_Wrapper.m_Debug_InputDelayedAttack;

        /// <summary>
        /// Enables only the Debug map. InputMaster.Enable also turns it on along with the others.
        /// </summary>
        public void Enable()
        {
            m_Wrapper.m_Debug.Enable();
        }
    }

    /// <summary>
    /// A fresh view on every read, over the same cached Debug actions.
    /// </summary>
    public DebugActions @Debug => new DebugActions(this);
}
