/*
 * One profile slot button in the profile select list. It always shows the slot number; for a
 * started profile it also shows the difficulty, the chapter name and where the highest unlocked
 * level sits in its chapter. SetProfileData stores the save values and renders the text, and a
 * locale change re-renders from those stored fields. ShowState folds the button-state enum into
 * three looks (regular, hovered, selected) that swap backgrounds and tween scale through one
 * shared animation context. Awake adds the CanvasGroupInteractionState and PointerEvents
 * components, so Interactable and PointerEvents work only after Awake.
 */
using MibeNo;
using MibeNo.UI.Animations;
using UnityEngine;
using MibeNo.Audio;
using TMPro;
using UnityEngine.Localization;
using DG.Tweening;

public class ProfileItem : MonoBehaviour, IButton
{
    [SerializeField]
    private GameObject hoveredBackground;
    [SerializeField]
    private GameObject selectedBackground;

    [SerializeField]
    private SoundEffect hoverSound;
    [SerializeField]
    private SoundEffect selectSound;

    [SerializeField]
    private TextMeshProUGUI profileTitle;
    [SerializeField]
    private TextMeshProUGUI profileDataDescription;

    [SerializeField]
    private LocalizedString easyDifficultyLString;
    [SerializeField]
    private LocalizedString mediumDifficultyLString;
    [SerializeField]
    private LocalizedString hardDifficultyLString;
    [SerializeField]
    private LocalizedString hardcoreDifficultyLString;

    /// <summary>
    /// A single context for both scale states, so going to one state takes over from the other.
    /// </summary>
    private TargetStateAnimationsContext animationsContext = new TargetStateAnimationsContext();

    private ScaleTargetStateAnimation regularScaleAnimationState;
    private ScaleTargetStateAnimation hoverScaleAnimationState;

    private CanvasGroupInteractionState canvasGroupInteractionState;

    /// <summary>
    /// Lets ShowHovered play the hover sound and tween only on entering hover, not on repeated
    /// Hovered or Pressed calls.
    /// </summary>
    private bool hovered = false;

    private int profileIndex;
    private bool profileStarted;
    private DifficultyLevel profileDifficultyLevel;
    private Level profileHighestUnlockedLevel;

    public bool Interactable => canvasGroupInteractionState.CanvasGroupInteractable;

    public PointerEvents PointerEvents { get; private set; }

    private void Awake()
    {
        canvasGroupInteractionState = gameObject.AddComponent<CanvasGroupInteractionState>();
        PointerEvents = gameObject.AddComponent<PointerEvents>();

        // Both tweens last 0.15 seconds with OutCubic easing; the hover state scales to 1.1.
        regularScaleAnimationState = new ScaleTargetStateAnimation(transform, Vector3.one, 0.15f, Ease.OutCubic);
        hoverScaleAnimationState = new ScaleTargetStateAnimation(transform, Vector3.one * 1.1f, 0.15f, Ease.OutCubic);
    }

    private void Start()
    {
        UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocaleChanged += LocalizationSettings_SelectedLocaleChanged;
    }

    private void OnDestroy()
    {
        UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocaleChanged -= LocalizationSettings_SelectedLocaleChanged;
    }

    public void SetProfileData(int profileIndex, bool started, DifficultyLevel difficultyLevel, int unlockedLevels)
    {
        this.profileIndex = profileIndex;
        this.profileStarted = started;
        this.profileDifficultyLevel = difficultyLevel;

        var levelsList = GameManager.Instance.LevelsManager.Levels;
        // unlockedLevels is a count, so it is clamped to at least 1 and at most the level count,
        // then turned into a zero-based index. Example: 0 unlocked gives index 0; 7 with 5 levels
        // gives index 4.
        int safeClampedUnlockedLevels = Mathf.Clamp(unlockedLevels, 1, levelsList.Count);

        profileHighestUnlockedLevel = levelsList[safeClampedUnlockedLevels - 1];

        UpdateProfileDescription();
    }

    private void LocalizationSettings_SelectedLocaleChanged(UnityEngine.Localization.Locale obj)
    {
        UpdateProfileDescription();
    }

    private void UpdateProfileDescription()
    {
        // The title is one-based: profile index 0 shows "P1".
        profileTitle.text = $"P{profileIndex + 1}";

        // Unstarted profiles show only a placeholder, and the stored difficulty and level are not
        // read.
        if (!profileStarted)
        {
            profileDataDescription.text = "---";
            return;
        }

        var allLevelsInChapter = profileHighestUnlockedLevel.Chapter.GetLevels();
        int currentLevelIndex = System.Array.IndexOf(allLevelsInChapter, profileHighestUnlockedLevel);

        var chapter = profileHighestUnlockedLevel.Chapter;

        System.Text.StringBuilder builder = new System.Text.StringBuilder();

        builder.AppendLine(GetDifficultyLevelLString(profileDifficultyLevel).GetLocalizedString());
        builder.AppendLine();
        // Falls back to the chapter's DevName when there is no localized name or it is empty.
        builder.AppendLine(chapter.LocalizedName != null && !chapter.LocalizedName.IsEmpty ? chapter.LocalizedName.GetLocalizedString() : chapter.DevName);
        // Position within the chapter, one-based. Example: the third of eight levels shows "3 /
        // 8".
        builder.AppendLine($"{currentLevelIndex + 1} / {allLevelsInChapter.Length}");

        profileDataDescription.text = builder.ToString();
    }

    private LocalizedString GetDifficultyLevelLString(DifficultyLevel difficultyLevel)
    {
        // Normal maps to the medium string. Values outside the four listed throw
        // ArgumentOutOfRangeException.
        return difficultyLevel switch
        {
            DifficultyLevel.Easy => easyDifficultyLString,
            DifficultyLevel.Normal => mediumDifficultyLString,
            DifficultyLevel.Hard => hardDifficultyLString,
            DifficultyLevel.Hardcore => hardcoreDifficultyLString,
            _ => throw new System.ArgumentOutOfRangeException(nameof(difficultyLevel)),
        };
    }

    /// <summary>
    /// Only plays the select sound; the visual state is changed through ShowState.
    /// </summary>
    public void NotifyClicked()
    {
        selectSound.Play();
    }

    private void ShowRegular()
    {
        hovered = false;
        animationsContext.GoToState(regularScaleAnimationState);

        hoveredBackground.SetActive(false);
        selectedBackground.SetActive(false);
    }

    private void ShowHovered()
    {
        if (hovered == true)
        {
            return;
        }

        hovered = true;
        hoverSound.Play();
        animationsContext.GoToState(hoverScaleAnimationState);

        hoveredBackground.SetActive(true);
        selectedBackground.SetActive(false);
    }

    private void ShowSelected()
    {
        // Clearing hovered here means a later Hovered call plays the hover sound again.
        hovered = false;
        animationsContext.GoToState(regularScaleAnimationState);

        hoveredBackground.SetActive(false);
        selectedBackground.SetActive(true);
    }

    public void ShowState(IButton.State state)
    {
        // Pressed reuses the hovered look, and its sound is skipped if the item is already
        // hovered. NotHovered and NotSelected return to the regular look. Any other value changes
        // nothing.
        switch (state)
        {
            case IButton.State.Regular:
                ShowRegular();
                break;
            case IButton.State.Hovered:
                ShowHovered();
                break;
            case IButton.State.NotHovered:
                ShowRegular();
                break;
            case IButton.State.Pressed:
                ShowHovered();
                break;
            case IButton.State.Selected:
                ShowSelected();
                break;
            case IButton.State.NotSelected:
                ShowRegular();
                break;
        }
    }
}
