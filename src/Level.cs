/*
 * Base component for a playable level: keeps unlock and completion state, chapter and thumbnail,
 * and defines the load, unload and render-preparation steps each level kind must implement.
 */
using System;
using UnityEngine;

public abstract class Level : MonoBehaviour
{
    public bool Unlocked { get; set; }
    public bool Completed { get; private set; }
    public Chapter Chapter { get; set; }
    public Sprite Thumbnail { get; set; }

    [ field: SerializeField ] public string DevName { get; protected set; }
    public string ID => id;

    public event Action<bool> OnCompletedChanged;

    /// <summary>
    /// Raises OnCompletedChanged on every call, even when the value does not change.
    /// </summary>
    public void SetCompleted(bool completed)
    {
        Completed = completed;
        OnCompletedChanged?.Invoke(Completed);
    }

    public abstract void Configure(
        LevelsManager levelsManager,
        LevelsPlayer levelsPlayer,
        LevelTransitions levelTransitions,
        LightController lightController,
        LevelsManager.IPreparationContextHandle preparationContextHandle);
    public abstract void PrepareForRender(Camera renderCamera, GameplayBackgrounds.BackgroundController backgroundController);
    public virtual void CleanUpAfterRender(Camera renderCamera) { }
    public abstract void Load(LoadLevelContext loadLevelContext, bool instantTransition);
    public abstract void Unload();

    public virtual void NotifyChapterStartSoon(float timeLeft)
    {
    }

    /// <summary>
    /// Serialized backing field for the read-only ID property; it has no setter in code.
    /// </summary>
    [SerializeField] private string id;
}
