/*
 * Spawns and removes a single localized input hint for the interact action, attached to a target
 * transform. At most one hint is held at a time: ShowInputHint returns early while one exists.
 * HideInputHint animates the hint out, destroys it when the animation ends, and clears the
 * reference at once so the next show spawns a fresh hint. The offset and custom text are read from
 * callbacks at spawn time.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;

public class InteractableHintModule
{
    private readonly GameObject targetObject;
    private readonly LocalizedString defaultHintLString;
    private readonly Func<Vector3> getWorldOffset;
    private readonly Func<LocalizedString> getCustomHintLString;

    private GameplayInputHint inputHint;

    public InteractableHintModule(GameObject targetObject,
            LocalizedString defaultHintLString,
            Func<Vector3> getWorldOffset,
            Func<LocalizedString> getCustomHintLString)
    {
        this.targetObject = targetObject;
        this.defaultHintLString = defaultHintLString;
        this.getWorldOffset = getWorldOffset;
        this.getCustomHintLString = getCustomHintLString;
    }

    public void ShowInputHint()
    {
        if (inputHint != null)
        {
            return;
        }

        var gameplayInputHints = Singleton<GameplayManager>.GetInstance().GameplayUI.GameplayInputHints;
        var customHintLString = getCustomHintLString.Invoke();
        // The custom string is used only if it is non-null and not empty; otherwise the default
        // string is used.
        var hintLString = customHintLString != null && !customHintLString.IsEmpty ? customHintLString : defaultHintLString;

        // want to display prompt near the center of the volume, parentDrivenPosition = true
        inputHint = gameplayInputHints.SpawnHint(
            Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Interact,
            hintLString,
            targetObject.transform, localPosition: getWorldOffset.Invoke()
        );

        inputHint.ShowAnimated();
    }

    public void HideInputHint()
    {
        if (inputHint == null)
        {
            return;
        }

        // A local copy is captured so the destroy callback targets this hint even after the field
        // is cleared or replaced.
        var hintToDestroy = inputHint;
        hintToDestroy.HideAnimated(() => GameObject.Destroy(hintToDestroy.gameObject));
        inputHint = null;
    }
}
