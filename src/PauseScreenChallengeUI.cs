using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using ValvaZa.DiscoSamurai.Keychains.UnlockConditions;

/// <summary>
/// The pause screen's note of the current level's challenge: the keychain it unlocks and the
/// condition to meet.
/// </summary>
public class PauseScreenChallengeUI : MonoBehaviour
{
    [SerializeField] private LevelItemKeychainIcon keychainIcon;
    [SerializeField] private TextMeshProUGUI conditionText;

    public void SetKeychainChallenge(Keychain keychain, KeychainUnlockConditionContainer unlockCondition)
    {
        gameObject.SetActive(true);

        keychainIcon.SetKeychain(keychain);
        conditionText.GetComponent<LocalizeStringEvent>().StringReference = unlockCondition.GetLocalizedString();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
