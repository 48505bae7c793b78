/*
 * Places levels in world space relative to the last shown level and switches the background and
 * lighting to the newly shown one. The only state is previousLevel. Show sets it, Restart and
 * RemoveLevel clear it, and the offset methods read it. DirectionalMoveAndShow first moves the
 * level to its computed position and then calls Show. On a first show, with no previous level, the
 * background and lights switch instantly and the hidden callback runs at once. Otherwise the
 * transition callbacks fire, the background switches with a direction context, and the lights and
 * callback are delayed by levelHiddenDelay.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using GameplayBackgrounds;
using MibeNo.Utility;

public class LevelTransitions : MonoBehaviour
{
    [SerializeField]
    private BackgroundController backgroundController;
    [SerializeField]
    private LightController lightController;
    
    /// <summary>
    /// The level most recently passed to Show. Null makes the next Show take the first-show path,
    /// with zero direction and instant switches.
    /// </summary>
    private Level previousLevel;

    public void Restart()
    {
        previousLevel = null;
    }

    /// <summary>
    /// The offset uses the larger of the two levels' distances and is not normalized, so the length
    /// of direction scales it. Example: previous level at (10,0,0) with distance 50, new level with
    /// distance 120, direction (1,0,0) gives a target of (130,0,0). With no previous level the
    /// target is the origin and PreviousLevelExists is false.
    /// </summary>
    public TransitionData GetDirectionalTransitionData(Vector3 direction, Level levelToShow)
    {
        Vector3 targetPosition = Vector3.zero;
        
        if (previousLevel != null)
        {
            targetPosition = previousLevel.GameObject.transform.position + direction * Mathf.Max(previousLevel.RequiredTransitionDistance, levelToShow.RequiredTransitionDistance);
        }
        
        return new TransitionData(targetPosition, direction, previousLevel != null);
    }
    
    /// <summary>
    /// Unlike GetDirectionalTransitionData, this uses only the previous level's distance and
    /// ignores the next level's.
    /// </summary>
    public Vector3 GetPositionForNextLevel(Vector3 direction)
    {
        if (previousLevel == null)
        {
            return Vector3.zero;
        }
        return previousLevel.GameObject.transform.position + direction * previousLevel.RequiredTransitionDistance;
    }
    
    public Vector3 DirectionalMoveAndShow(Vector3 direction, Level levelToShow, Action onPreviousLevelHidden = null, float levelHiddenDelay = 0.1f)
    {
        var transitionData = GetDirectionalTransitionData(direction, levelToShow);

        // The position must be set before Show, because Show derives the transition direction from
        // the difference between the two levels' positions.
        levelToShow.GameObject.transform.position = transitionData.TargetPosition;
        
        return Show(levelToShow, onPreviousLevelHidden, levelHiddenDelay);
    }
    
    public Vector3 Show(Level levelToShow, Action onPreviousLevelHidden = null, float levelHiddenDelay = 0.1f)
    {
        // Unity's normalized returns zero for a near-zero vector, so two levels at the same
        // position also give a zero direction.
        Vector3 transitionDirection = previousLevel == null ? Vector3.zero : (levelToShow.GameObject.transform.position - previousLevel.GameObject.transform.position).normalized;
        
        if (previousLevel == null)
        {
            var backgroundSwitchContext = new BackgroundSwitchContext(Vector2.zero);
            if (levelToShow.BackgroundDefinition != null)
            {
                levelToShow.BackgroundDefinition.ShowInstant(backgroundController, backgroundSwitchContext);
            }
            else
            {
                backgroundController.HideCurrent(backgroundSwitchContext);
            }
            
            ApplyLevelLightSettings(levelToShow);
            
            onPreviousLevelHidden?.Invoke();
        }
        else
        {
            // Both callbacks run before the background switch, the new level's first and then the
            // previous level's.
            levelToShow.OnTransitionToThisLevel?.Invoke();
            previousLevel.OnTransitionToNewLevel?.Invoke();
            
            var backgroundSwitchContext = new BackgroundSwitchContext(transitionDirection.TopDown3DTo2D());
            if (levelToShow.BackgroundDefinition != null)
            {
                levelToShow.BackgroundDefinition.Show(backgroundController, backgroundSwitchContext);
            }
            else
            {
                backgroundController.HideCurrent(backgroundSwitchContext);
            }
            
            // The closure captures levelToShow, so after levelHiddenDelay seconds it applies that
            // level's lights even if previousLevel has changed by then.
            DOVirtual.DelayedCall(levelHiddenDelay, () =>
                                                    {
                                                        ApplyLevelLightSettings(levelToShow);

                                                        onPreviousLevelHidden?.Invoke();
                                                    });
        }
        
        ShadowUtils.customShadowVolumeCenter = levelToShow.GameObject.transform;

        // Assigned last, because every earlier step still needs the old level.
        previousLevel = levelToShow;
        
        // This is the normalized direction from the old level to the new one, or zero on a first
        // show.
        return transitionDirection;
    }

    /// <summary>
    /// The field is cleared only when the same instance is passed, so that later offsets are not
    /// measured from a removed level.
    /// </summary>
    public void RemoveLevel(Level levelTransitionsLevel)
    {
        if (previousLevel == levelTransitionsLevel)
        {
            previousLevel = null;
        }
    }

    /// <summary>
    /// A level without light settings falls back to the directional light alone.
    /// </summary>
    private void ApplyLevelLightSettings(Level level)
    {
        if (level.LightSettings == null)
        {
            lightController.ShowOnlyDirectionalLight();
        }
        else
        {
            level.LightSettings.Apply(lightController);
        }
    }

    /// <summary>
    /// Immutable result of GetDirectionalTransitionData. TransitionDirection holds the direction
    /// exactly as passed in.
    /// </summary>
    public class TransitionData
    {
        public Vector3 TargetPosition { get; }
        public Vector3 TransitionDirection { get; }
        public bool PreviousLevelExists { get; }
        
        public TransitionData(
            Vector3 targetPosition, 
            Vector3 transitionDirection,
            bool previousLevelExists)
        {
            TargetPosition = targetPosition;
            TransitionDirection = transitionDirection;
            PreviousLevelExists = previousLevelExists;
        }
    }
    
    /// <summary>
    /// Describes one level for the transitions. A null BackgroundDefinition hides the current
    /// background, and a null LightSettings shows only the directional light.
    /// RequiredTransitionDistance, which defaults to 50, spaces this level from its neighbours.
    /// </summary>
    public class Level
    {
        public GameObject GameObject { get; }
        public BackgroundDefinition BackgroundDefinition { get; }
        public ILightSettings LightSettings { get; }
        public float RequiredTransitionDistance { get; }

        /// <summary>
        /// These are public fields, so callers can replace them after construction. The first runs
        /// when another level is shown after this one, and the second when this one is shown over a
        /// previous level.
        /// </summary>
        public Action OnTransitionToNewLevel;
        public Action OnTransitionToThisLevel;
        
        public Level(
            GameObject gameObject, 
            BackgroundDefinition backgroundDefinition,
            ILightSettings lightSettings,
            float distance = 50,
            Action onTransitionToNewLevel = null,
            Action onTransitionToThisLevel = null)
        {
            GameObject = gameObject;
            BackgroundDefinition = backgroundDefinition;
            LightSettings = lightSettings;
            RequiredTransitionDistance = distance;
            OnTransitionToNewLevel = onTransitionToNewLevel;
            OnTransitionToThisLevel = onTransitionToThisLevel;
        }
    }
}
