/*
 * Asset holding a tutorial popup's title, text, image and video clip, exposed read-only through
 * properties.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Video;

[CreateAssetMenu(menuName = "SO/TutorialPopupContentData")]
public class TutorialPopupContentData : ScriptableObject
{
    [SerializeField]
    LocalizedString title;
    [SerializeField]
    LocalizedStringWithArgs text;
    [SerializeField]
    Sprite image;
    [SerializeField]
    VideoClip videoClip;

    public LocalizedString Title => title;
    public LocalizedStringWithArgs Text => text;
    public Sprite Image => image;
    public VideoClip VideoClip => videoClip;

    /// <summary>
    /// Assigns the clip and starts preparing it without playing.
    /// </summary>
    public void PrepareVideoPlayer(VideoPlayer videoPlayer)
    {
        videoPlayer.clip = videoClip;
        videoPlayer.Prepare();
    }
}
