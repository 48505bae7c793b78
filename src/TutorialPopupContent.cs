/*
 * Fills one tutorial popup page with a video and localized text, and plays or stops the video as
 * the page is activated or deactivated. SetContents must run before Activate or Deactivate, which
 * use the player it picks.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Video;
using TMPro;

public class TutorialPopupContent : MonoBehaviour
{
    [SerializeField]
    VideoPlayer defaultVideoPlayer;
    [SerializeField]
    TextMeshProUGUI text;
    [SerializeField]
    TextInputActionsProcessor textInputActionsProcessor;

    LocalizeStringEvent localizeStringEvent;
    VideoPlayer usedVideoPlayer;

    void Awake()
    {
        localizeStringEvent = gameObject.AddComponent<LocalizeStringEvent>();
        // Each localized update passes through textInputActionsProcessor before reaching the text.
        localizeStringEvent.OnUpdateString.AddListener(updatedString => text.text = textInputActionsProcessor.Process(updatedString));
    }

    public void SetContents(VideoClip videoClip, LocalizedString textLString, VideoPlayer videoPlayer)
    {
        usedVideoPlayer = videoPlayer ?? defaultVideoPlayer;
        usedVideoPlayer.clip = videoClip;

        try
        {
            localizeStringEvent.enabled = true;
            localizeStringEvent.StringReference = textLString;
        }
        catch
        {
            // If assigning the reference throws, localization is switched off so it cannot
            // overwrite the fixed error text.
            localizeStringEvent.enabled = false;
            text.text = "<Translation error>";
        }
        
        // Prepared and then paused, so the clip loads but waits for Activate.
        usedVideoPlayer.Prepare();
        usedVideoPlayer.Pause();
    }

    public void Activate()
    {
        usedVideoPlayer.Play();
    }

    public void Deactivate()
    {
        usedVideoPlayer.Stop();
    }
}
