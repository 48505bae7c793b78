/*
 * Debug screen listing every chapter's levels as buttons, registered with DebugUIManager. Show
 * finds the LevelsPlayer and rebuilds the buttons; a click cancels the current objective, unloads
 * the current level and loads the chosen one.
 */
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.UI;

public class LevelsDebug : MonoBehaviour, DebugUIManager.IScreen
{
	[SerializeField] private GameObject content;
	[SerializeField] private FieldPool<LevelsDebugChapterSection> chapterSectionsPool;

	/// <summary>
	/// Created in Awake, which runs before OnEnable, then enabled and disabled along with the
	/// component.
	/// </summary>
	private InputMaster inputMaster;
	private LevelsManager levelsManager;
	private LevelsPlayer levelsPlayer;

	private void OnEnable()
	{
		inputMaster.Enable();
	}

	private void OnDisable()
	{
		inputMaster.Disable();
	}

	private void Awake()
	{
		inputMaster = new InputMaster();
	}

	private void Start()
	{
		Hide();

		DebugUIManager.GetInstance()
			?.RegisterScreen(this, DebugUIManager.InteractiveDebugGroup);
	}

	private void OnDestroy()
	{
		DebugUIManager.GetInstance()?.UnregisterScreen(this);
	}

	private void ConfigureButtons()
	{
		Chapter[] chapters = GameManager.Instance.GetAllChapters();
		// One pooled section per chapter, matched by index.
		chapterSectionsPool.PrepareInstances(chapters.Length);
		for (int i = 0; i < chapters.Length; i++)
		{
			Chapter chapter = chapters[i];
			Level[] levels = chapter.GetLevels();
			LevelsDebugChapterSection section = chapterSectionsPool.Instances[i];

			section.ChapterTitleTextGui.text = chapter.name;

			FieldPool<Button> levelButtonsPool = section.LevelButtonsPool;
			levelButtonsPool.PrepareInstances(levels.Length);

			for (int j = 0; j < levels.Length; j++)
			{
				Button levelButton = levelButtonsPool.Instances[j];
				Level level = levels[j];
				levelButton.gameObject.SetActive(true);
				// Clearing listeners stops repeated Show calls from stacking handlers; level is a
				// per-iteration local, so each button loads its own level.
				levelButton.onClick.RemoveAllListeners();
				levelButton.onClick.AddListener(() =>
				{
					GameplayManager.GetInstance().ObjectiveManager.CancelCurrentObjective();
					levelsPlayer.UnloadLevel(levelsPlayer.CurrentLevel);
					levelsPlayer.LoadLevel(level);
				});
				// The label is the 1-based position within the chapter, so the third level reads
				// "3".
				levelButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = (j + 1).ToString();
			}

			// Pooled buttons left over from a chapter with more levels are hidden.
			for (int j = levels.Length; j < levelButtonsPool.Instances.Count; j++)
			{
				levelButtonsPool.Instances[j].gameObject.SetActive(false);
			}
		}
	}

	private bool IsUIVisible()
	{
		return content.gameObject.activeSelf;
	}

	public bool CanShow()
	{
		// Offered only while a GameplayManager exists in the scene.
		return FindObjectOfType<GameplayManager>() != null;
	}

	public void Show()
	{
		levelsManager = FindObjectOfType<LevelsManager>(true);
		levelsPlayer = FindObjectOfType<LevelsPlayer>(true);

		ConfigureButtons();

		content.gameObject.SetActive(true);
	}

	public void Hide()
	{
		content.gameObject.SetActive(false);
	}
}
