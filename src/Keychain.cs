using System;
using UnityEngine;
using UnityEngine.Localization;
using ValvaZa.DiscoSamurai.Keychains.UnlockConditions;

/// <summary>
/// A perk the player unlocks by beating a level's challenge and then equips in a slot. Each
/// subclass changes the player or the enemies in Apply and undoes it in Unapply. The unlock and
/// noticed states live only at run time; the save system writes and restores them.
/// </summary>
public abstract class Keychain : ScriptableObject
{
    [SerializeField] private string id;
    [SerializeField] private LocalizedString localizedName;
    [SerializeField] private Sprite icon;
    [SerializeField] protected LocalizedStringWithArgsInline descriptionLString;

    private KeychainUnlockConditionContainer unlockCondition;

    /// <summary>
    /// Raised only when the keychain goes from locked to unlocked.
    /// </summary>
    public event Action OnUnlock;

    public string ID => id;
    public LocalizedString LocalizedName => localizedName;
    public Sprite Icon => icon;
    public bool Unlocked { get; private set; }

    /// <summary>
    /// Whether the unlock screen has already shown this keychain since it was unlocked.
    /// </summary>
    public bool Noticed { get; private set; }

    public bool AssignedUnlockCondition => unlockCondition != null;

    /// <summary>
    /// The level whose challenge unlocks this keychain; null until an unlock condition is set.
    /// </summary>
    public Level TargetLevel => unlockCondition?.TargetLevel;

    /// <summary>
    /// The challenge is open once the level it belongs to has been reached.
    /// </summary>
    public bool CanBeUnlocked => AssignedUnlockCondition && TargetLevel != null && TargetLevel.Unlocked;

    public LocalizedString LocalizedUnlockCondition => unlockCondition?.GetLocalizedString();

    /// <summary>
    /// Perks that show numbers in their text override this to fill the arguments in.
    /// </summary>
    public virtual LocalizedString LocalizedDescription => descriptionLString.CreateLocalizedString();

    public void SetUnlockCondition(KeychainUnlockConditionContainer unlockCondition)
    {
        this.unlockCondition = unlockCondition;
    }

    public void NotifyUnlockConditionMet()
    {
        Unlock();
    }

    public void Unlock()
    {
        if (Unlocked)
        {
            return;
        }

        Unlocked = true;
        OnUnlock?.Invoke();
    }

    public void Lock()
    {
        Unlocked = false;
    }

    public void SetNoticed(bool noticed)
    {
        Noticed = noticed;
    }

    public abstract void Apply(GameplayManager gameplayManager);

    public abstract void Unapply(GameplayManager gameplayManager);
}
