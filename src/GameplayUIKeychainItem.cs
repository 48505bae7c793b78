/*
 * Displays one keychain in the gameplay list by pointing the name and description localizers at
 * the keychain's localized strings and setting its icon sprite.
 */
using MibeNo;
using MibeNo.UI.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public class GameplayUIKeychainItem : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI keychainName;
    [SerializeField] private TextMeshProUGUI keychainDescription;
    [SerializeField] private Image keychainIcon;

    public void SetKeychain(Keychain keychain)
    {
        keychainName.GetComponent<LocalizeStringEvent>().StringReference = keychain.LocalizedName;
        keychainDescription.GetComponent<LocalizeStringEvent>().StringReference = keychain.LocalizedDescription;
        keychainIcon.sprite = keychain.Icon;
    }
}
