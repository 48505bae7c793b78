/*
 * Holds one chapter's title text and level-button pool, exposed read-only for LevelsDebug to fill.
 */
using MibeNo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelsDebugChapterSection : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI chapterTitleTextGui;
	[SerializeField] private FieldPool<Button> levelButtonsPool;

	public TextMeshProUGUI ChapterTitleTextGui => chapterTitleTextGui;
	public FieldPool<Button> LevelButtonsPool => levelButtonsPool;
}
