/*
 * Groups the levels placed under it as children and holds presentation data for the chapter slide
 * and thumbnails. Awake caches the child levels and gives each a back-reference to this chapter.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;

public class Chapter : MonoBehaviour
{
    [SerializeField] private Sprite thumbnail = default;
    [SerializeField] private int indexOfLevelUsedForThumbnailGeneration = default;
    [SerializeField] private LocalizedString localizedName = null;
    [SerializeField] private SegmentedSong song;
    [SerializeField] private Sprite chapterSlideBackground;
    [SerializeField] private Color chapterSlideTint;

    [Space]
    [SerializeField] private string devName;

    public int Index { get; set; }
    public Sprite Thumbnail => thumbnail;
    public LocalizedString LocalizedName => localizedName;
    public SegmentedSong Song => song;
    public string DevName => devName;
    /// <summary>
    /// True if any cached level is unlocked; with no levels it is false.
    /// </summary>
    public bool Unlocked => GetLevels().Any(x => x.Unlocked);

    /// <summary>
    /// Only the chapter with index 0 is included in the demo.
    /// </summary>
    public bool IncludedInDemo => Index == 0;
    public int IndexOfLevelUsedForThumbnailGeneration => indexOfLevelUsedForThumbnailGeneration;
    public Sprite ChapterSlideBackground => chapterSlideBackground;
    public Color ChapterSlideTint => chapterSlideTint;

    public Level ChapterTransitionLevel { get; set; }
    public bool Playable => IsPlayable(Index);

    /// <summary>
    /// Filled in Awake; GetLevels returns null until then.
    /// </summary>
    Level[] levels;

    /// <summary>
    /// Passing true to GetComponentsInChildren in FindLevels also finds levels on inactive
    /// children.
    /// </summary>
    void Awake()
    {
        levels = FindLevels();
        
        foreach (var level in levels)
        {
            level.Chapter = this;
        }
    }

    public Level[] GetLevels()
    {
        return levels;
    }

    /// <summary>
    /// Queries the hierarchy again on each call, unlike GetLevels, which returns the array cached
    /// in Awake.
    /// </summary>
    public Level[] FindLevels()
    {
        return GetComponentsInChildren<Level>(true);
    }

    public void SetThumbnail(Sprite thumbnail)
    {
        this.thumbnail = thumbnail;
    }

    public bool IsPlayable(int asIndex)
    {
        return true;
    }
}
