/*
 * Holds the references for one debug row; KeychainsDebug.Start fills and wires them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class KeychainsDebugKeychainItem : MonoBehaviour
{
    public Keychain keychain;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI descriptionText;
    public Button lockBtn;
    public Button unlockBtn;
}
