/*
 * Provides a debug screen, registered with the DebugUIManager singleton, that while its content is
 * visible lists every level of the current level's chapter as a pooled button; clicking one
 * unloads the current level and loads the chosen one. Showing the screen binds the character
 * actions debug panel to the player taken from the scene's CombatManager, and hiding unbinds it.
 * Start hides the screen before registering it, and OnDestroy unregisters it.
 */
using MibeNo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MibeNo.MovementSystems;

public class GameplayDebug : MonoBehaviour, DebugUIManager.IScreen
{
    [SerializeField]
    private GameObject content;

    [SerializeField]
    private FieldPool<Button> levelButtonsPool;
    
    [SerializeField]
    private CharacterActionsDebug characterActionsDebug;
    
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
    
    /// <summary>
    /// Unity runs Awake before OnEnable, so inputMaster exists by the time OnEnable enables it.
    /// </summary>
    private void Awake()
    {
        inputMaster = new InputMaster();
        levelsManager = FindObjectOfType<LevelsManager>(true);
        levelsPlayer = FindObjectOfType<LevelsPlayer>(true);
        
        levelButtonsPool.Init();
    }
    
    private void Start()
    {
        Hide();
        Singleton<DebugUIManager>.GetInstance()?.RegisterScreen(this);
    }
    
    private void OnDestroy()
    { 
        Singleton<DebugUIManager>.GetInstance()?.UnregisterScreen(this);
    }
    
    private void Update()
    {
        // Buttons are rebuilt every frame while shown, so they follow level changes; with no
        // current level the list is empty and every pooled button is hidden.
        if (IsUIVisible())
        {
            Level[] levels = levelsPlayer.CurrentLevel != null
                ? levelsPlayer.CurrentLevel.Chapter.GetLevels()
                : new Level[0];
            Level[] activeLevels = levels;

            levelButtonsPool.PrepareInstances(activeLevels.Length);

            for (int i = 0; i < activeLevels.Length; i++)
            {
                Button button = levelButtonsPool.Instances[i];
                // A fresh local per iteration, so each click handler loads its own level rather
                // than the last one in the loop.
                Level level = levels[i];
                
                button.gameObject.SetActive(true);
                // Clearing first keeps one handler per button even though the buttons are rebuilt
                // each frame.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() =>
                {
                    levelsPlayer.UnloadLevel(levelsPlayer.CurrentLevel);
                    levelsPlayer.LoadLevel(level, false);
                });
                button.GetComponentInChildren<TextMeshProUGUI>().text = level.name;
            }

            for (int i = activeLevels.Length; i < levelButtonsPool.Instances.Count; i++)
            {
                levelButtonsPool.Instances[i].gameObject.SetActive(false);
            }
        }
    }
    
    private bool IsUIVisible()
    {
        return content.gameObject.activeSelf;
    }

    public bool CanShow()
    {
        return FindObjectOfType<GameplayManager>() != null;
    }
    
    public void Show()
    {
        content.gameObject.SetActive(true);
       
        characterActionsDebug.Bind(FindObjectOfType<CombatManager>().Player.GetComponent<Player>());
    }
    
    public void Hide()
    {
        content.gameObject.SetActive(false);
        characterActionsDebug.Unbind();
    }
}
