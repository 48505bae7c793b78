/*
 * Animates one dialogue portrait and picks which image and sprite it shows for a character. Four
 * target states built in Awake combine canvas-group alpha with an offset from the anchored
 * position at Awake. Strong states move further, and strong hiding takes twice as long as weak
 * hiding. Show snaps to a hidden state, enables only the chosen image among those it manages, then
 * animates in. Hide animates out and can call back once the hide time has passed.
 */
using DG.Tweening;
using System;
using System.Linq;
using MibeNo.Dialogues;
using MibeNo.Debugging;
using MibeNo.UI.Animations;
using UnityEngine;
using UnityEngine.UI;
using SerializableDictionaryLib;
using UnityEngine.UI.Extensions;

public class DialogueAvatarUI : MonoBehaviour
{
    /// <summary>
    /// Serializable map from a character definition to the Image used for it.
    /// </summary>
    [Serializable]
    private class CharactersAvatarsImages : SerializableDictionary<CharacterDefinition, Image> { }

    [SerializeField]
    private Image defaultMaleAvatarImage;
    [SerializeField]
    private Image defaultFemaleAvatarImage;
    [SerializeField]
    private CharactersAvatarsImages charactersAvatarsImages;
    [SerializeField]
    private CharactersAvatarsImages casualCharactersAvatarsImages;

    private TargetStateAnimationsContext animationsContext = new TargetStateAnimationsContext();

    private CombinedTargetStateAnimation strongHiddenAnimationState;
    private CombinedTargetStateAnimation weakHiddenAnimationState;
    private CombinedTargetStateAnimation shownAnimationState;
    private CombinedTargetStateAnimation shownFastAnimationState;

    private bool? shown;

    /// <summary>
    /// Offsets are relative to the anchored position at Awake, which becomes the shown position.
    /// For example, at (300, 0) the strong hidden state sits at (100, -200) and the weak one at
    /// (250, -25).
    /// </summary>
    private void Awake()
    {
        CanvasGroup canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
        RectTransform rect = (RectTransform)transform;
        const float duration = 0.5f;
        const Ease ease = Ease.OutCubic;
        strongHiddenAnimationState = new CombinedTargetStateAnimation(
            new AlphaTargetStateAnimation(canvasGroup, 0f, duration, ease),
            new AnchoredPositionTargetStateAnimation(rect, rect.anchoredPosition + new Vector2(-200, -200), duration, ease));
        weakHiddenAnimationState = new CombinedTargetStateAnimation(
            new AlphaTargetStateAnimation(canvasGroup, 0f, 0.25f, ease),
            new AnchoredPositionTargetStateAnimation(rect, rect.anchoredPosition + new Vector2(-50, -25), 0.25f, ease));
        shownAnimationState = new CombinedTargetStateAnimation(
            new AlphaTargetStateAnimation(canvasGroup, 1, duration, ease),
            new AnchoredPositionTargetStateAnimation(rect, rect.anchoredPosition, duration, ease));
        shownFastAnimationState = new CombinedTargetStateAnimation(
            new AlphaTargetStateAnimation(canvasGroup, 1, 0.5f, ease),
            new AnchoredPositionTargetStateAnimation(rect, rect.anchoredPosition, 0.5f, ease));
    }

    private void Start()
    {
        // Null means Show has not run yet, so a Show that came before Start is not undone here.
        if (shown == null)
        {
            shown = false;
            animationsContext.GoToStateInstant(strongHiddenAnimationState);
        }
    }

    public void Show(ICharacter character, bool useCasualAvatars, bool strong)
    {
        shown = true;

        // Snapping to hidden first makes every Show animate in from the chosen offset, even on a
        // reused portrait.
        animationsContext.GoToStateInstant(strong ? strongHiddenAnimationState : weakHiddenAnimationState);

        defaultMaleAvatarImage.gameObject.SetActive(false);
        defaultFemaleAvatarImage.gameObject.SetActive(false);
        Image defaultAvatarImage = character.IsMale() ? defaultMaleAvatarImage : defaultFemaleAvatarImage;

        foreach (Image item in charactersAvatarsImages.Values.Concat(casualCharactersAvatarsImages.Values))
        {
            item.gameObject.SetActive(false);
        }

        Image avatarImage = null;

        // Image lookup order: the casual map when requested, then the regular map, then the
        // default male or female image.
        if (useCasualAvatars)
        {
            // When no key matches, FirstOrDefault yields a default pair whose Value is null, which
            // lets the next fallback run.
            avatarImage = casualCharactersAvatarsImages.FirstOrDefault(x => x.Key == character).Value;
        }

        if (avatarImage == null)
        {
            avatarImage = charactersAvatarsImages.FirstOrDefault(x => x.Key == character).Value;
        }

        if (avatarImage == null)
        {
            avatarImage = defaultAvatarImage;
        }

        avatarImage.gameObject.SetActive(true);
        // The sprite is set only on mapped images; a default image keeps its own sprite. The
        // casual sprite is preferred when requested, then the regular one. If both are null, the
        // image keeps its current sprite.
        if (avatarImage != defaultAvatarImage)
        {
            Sprite sprite = null;

            if (useCasualAvatars)
            {
                sprite = character.GetCasualAvatar();
            }

            if (sprite == null)
            {
                sprite = character.GetAvatar();
            }

            if (sprite != null)
            {
                avatarImage.sprite = sprite;
            }
        }

        animationsContext.GoToState(strong ? shownAnimationState : shownFastAnimationState);
    }

    public void Hide(bool strong)
    {
        Hide(null, strong);
    }

    /// <summary>
    /// onFinished is invoked once the hide animation has ended (on unscaled time), unless this
    /// portrait was destroyed first.
    /// </summary>
    public void Hide(Action onFinished, bool strong)
    {
        shown = false;

        animationsContext.GoToState(strong ? strongHiddenAnimationState : weakHiddenAnimationState);

        if (onFinished != null)
        {
            // The delays match the hide durations set in Awake: 0.5 s for strong and 0.25 s for
            // weak.
            DOVirtual.DelayedCall(strong ? 0.5f : 0.25f, () =>
            {
                // Unity's null check on this is true once the component is destroyed.
                if (this != null)
                {
                    onFinished();
                }
            });
        }
    }
}
