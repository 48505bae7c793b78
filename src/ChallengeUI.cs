/*
 * Shows one keychain's unlock condition as a challenge line; an unlocked keychain gets the
 * completed icon, dimmed text and a cross-out line.
 */
using ValvaZa.DiscoSamurai;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;

public class ChallengeUI : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI challengeDescription;
    [SerializeField]
    TextMeshProUGUI label;
    [SerializeField]
    GameObject completedIcon;
    [SerializeField]
    GameObject crossoutLine;

    Keychain keychain;

    Color originalTextColor;

    private void Awake()
    {
        // Captured once, so each SetKeychain starts from the same base color and repeated calls
        // never compound the dimming.
        originalTextColor = challengeDescription.color;

        label.GetComponent<LocalizeStringEvent>().OnUpdateString.AddListener(_ =>
        {
            // Appends a colon each time the label's localized text is refreshed.
            label.text += ":";
        });
    }

    public void SetKeychain(Keychain keychain)
    {
        this.keychain = keychain;
        challengeDescription.GetComponent<LocalizeStringEvent>().StringReference = keychain.LocalizedUnlockCondition;

        if(keychain.Unlocked)
        {
            completedIcon.SetActive(true);
            // Multiplying a Color by 0.7 scales alpha too, so completed text is both darker and
            // more transparent.
            challengeDescription.color = originalTextColor * 0.7f;
            crossoutLine.gameObject.SetActive(true);
        }
        else
        {
            completedIcon.SetActive(false);
            challengeDescription.color = originalTextColor;
            crossoutLine.gameObject.SetActive(false);
        }
    }
}
