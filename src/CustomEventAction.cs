/*
 * Holds an action configured in the inspector and runs it in Perform according to objectType. The
 * control types are handled directly: invoking the exit or signal callback, hiding or showing the
 * player through the GameplayManager singleton and the level's CommonScenarioUtility, storing the
 * picked motor index, or firing both the UnityEvent and the UltEvent. The four target types
 * instead call the method named by method on targetObject by reflection, passing at most one
 * serialized parameter. GetTargetType and GetTargetMethods map a target type to its component type
 * and to the method names that apply to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class CustomEventAction
{
    [SerializeField] private ObjectType objectType;
    [SerializeField] private MonoBehaviour targetObject;
    [SerializeField] private string method;
    [SerializeField] private UnityEngine.Object objectReferenceParameter;
    [SerializeField] private UnityEngine.Localization.LocalizedString localizedStringParameter;
    [SerializeField] private string stringParameter;
    [SerializeField] private int intParameter;
    
    [SerializeField] private UnityEvent unityEvent;
    [SerializeField] private UltEvents.UltEvent ultEvent;

    public MonoBehaviour TargetObject => targetObject;

    public void Perform(Action onExitRequested, Action<string> onSignalSent)
    {
        // Fetched before the type checks, so a GameplayManager instance is requested even for
        // types that do not use it.
        var gameplayManager = Singleton<GameplayManager>.GetInstance();
        var player = gameplayManager.Player;

        if (objectType == ObjectType.PerformLevelExit)
        {
            onExitRequested?.Invoke();
            return;
        }
        else if (objectType == ObjectType.SendSignal)
        {
            onSignalSent?.Invoke(stringParameter);
            return;
        }
        else if (objectType == ObjectType.HidePlayer)
        {
            // Starts a half-second despawn effect, then the CommonScenarioUtility found on or
            // above the level instance disables the player.
            player.FX.Despawn(0.5f);
            gameplayManager.LevelInstance.GetComponentInParent<CommonScenarioUtility>().DisablePlayerFromCustomEvent(player);
            return;
        }
        else if (objectType == ObjectType.ShowPlayer)
        {
            player.FX.Spawn(0.5f);
            gameplayManager.LevelInstance.GetComponentInParent<CommonScenarioUtility>().EnablePlayerFromCustomEvent(player);
            return;
        }
        else if (objectType == ObjectType.SetPickedMotor)
        {
            GlobalSettings.PickedMotorIndex = intParameter;
            return;
        }
        else if (objectType == ObjectType.UnityEvent)
        {
            // Both events fire in order; either may be unassigned.
            unityEvent?.Invoke();
            ultEvent?.Invoke();
            return;
        }
        
        // Reached only for DialogueTrigger, InteractableObject, RoomExit and LevelExit, since
        // every other named type returned above.
        if (targetObject != null && !string.IsNullOrWhiteSpace(method))
        {
            // Type.GetMethod(string) searches public methods only and throws
            // AmbiguousMatchException when the name is overloaded.
            var methodInfo = targetObject.GetType().GetMethod(method);

            if (methodInfo != null)
            {
                var runtimeParameters = new List<object>();

                // Only the first parameter's type is checked. Candidates are tried in order
                // (object reference, localized string, plain string) and the first assignable one
                // is passed. For a method taking a string while objectReferenceParameter holds a
                // Transform, the Transform and the LocalizedString are rejected and
                // stringParameter is passed. If nothing fits, the argument array is empty, so only
                // a parameterless method can be invoked successfully.
                var parameterTemplateType =
                    methodInfo.GetParameters().FirstOrDefault()?.ParameterType;
                if (parameterTemplateType != null &&
                    objectReferenceParameter != null &&
                    parameterTemplateType.IsAssignableFrom(objectReferenceParameter.GetType()))
                {
                    runtimeParameters.Add(objectReferenceParameter);
                }
                else if (parameterTemplateType != null &&
                         localizedStringParameter != null &&
                         parameterTemplateType.IsAssignableFrom(localizedStringParameter.GetType()))
                {
                    runtimeParameters.Add(localizedStringParameter);
                }
                else if (parameterTemplateType != null &&
                         stringParameter != null &&
                         parameterTemplateType.IsAssignableFrom(stringParameter.GetType()))
                {
                    runtimeParameters.Add(stringParameter);
                }

                methodInfo?.Invoke(targetObject, runtimeParameters.ToArray());
            }
        }
    }

    public void SetAsLevelEndAction()
    {
        // Only the type changes; the target and parameter fields keep their values but are ignored
        // for this type.
        this.objectType = ObjectType.PerformLevelExit;
    }

    public static Type GetTargetType(ObjectType objectType)
    {
        // Null for every type that is not a reflection target.
        return objectType switch
        {
            ObjectType.DialogueTrigger => typeof(DialogueTrigger),
            ObjectType.InteractableObject => typeof(InteractableObject),
            ObjectType.RoomExit => typeof(RoomExit),
            ObjectType.LevelExit => typeof(LevelExit),
            _ => null,
        };
    }

    public static string[] GetTargetMethods(ObjectType objectType)
    {
        // nameof ties each name to a real member at compile time; non-target types get an empty
        // array.
        switch (objectType)
        {
            case ObjectType.DialogueTrigger:
                return new[] { nameof(DialogueTrigger.Activate), nameof(DialogueTrigger.Deativate) };
            case ObjectType.InteractableObject:
                return new[] { nameof(InteractableObject.Activate), nameof(InteractableObject.Deactivate), nameof(InteractableObject.SetAsObjective), nameof(InteractableObject.SetProfile),
                    nameof(InteractableObject.Show), nameof(InteractableObject.Hide), nameof(InteractableObject.HideAnimated), nameof(InteractableObject.ShowAnimated) };
            case ObjectType.RoomExit:
                return new[] { nameof(RoomExit.Activate), nameof(RoomExit.Deactivate), nameof(RoomExit.SetAsObjective), nameof(RoomExit.SetProfile) };
            case ObjectType.LevelExit:
                return new[] { nameof(LevelExit.Activate), nameof(LevelExit.Deactivate), nameof(LevelExit.SetAsObjective), nameof(LevelExit.SetProfile) };
            default:
                return new string[0];
        }
    }
    
    /// <summary>
    /// Values 0 to 30 are reflection targets that need targetObject and method; 40 to 90 are
    /// handled directly in Perform. Values are serialized as integers.
    /// </summary>
    public enum ObjectType
    {
        DialogueTrigger = 0,
        InteractableObject = 10,
        RoomExit = 20,
        LevelExit = 30,
        
        PerformLevelExit = 40,
        SendSignal = 50,
        ShowPlayer = 60,
        HidePlayer = 70,
        SetPickedMotor = 80,
        UnityEvent = 90,
    }
}
