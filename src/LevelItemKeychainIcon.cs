using MibeNo.Utility;
using UnityEngine;
using UnityEngine.UI;

public class LevelItemKeychainIcon : MonoBehaviour
{
    public Keychain AssignedKeychain { get; private set; }

    [SerializeField] Image iconImage;

    /// <summary>
    /// Sets appearance of the icon to represent a keychain of given type.
    /// </summary>
    public void SetKeychain(Keychain keychain)
    {
        AssignedKeychain = keychain;
        iconImage.sprite = keychain.Icon;
    }
}
