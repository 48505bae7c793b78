/*
 * Lists the keychains currently chosen for gameplay, refreshing on Start and whenever
 * GameplayManager reports a change. UpdateDisplay grows a pooled set of item views to the
 * selection count, enables that many and assigns one keychain to each in order. The title and the
 * selection hint appear only once some keychain in the game config is unlocked or can be unlocked.
 */
using System.Linq;
using MibeNo.Utility;
using MibeNo.UI.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization.Components;

public class GameplayKeychainsUI : MonoBehaviour
{
    [SerializeField] private GameObject title;

    [SerializeField] private GameObject keychainsSelectTutorialHint;

    [SerializeField] private FieldPool<GameplayUIKeychainItem> keychainItemsPool;

    [SerializeField] private EntryAnimation entryAnimation;

    private void Start()
    {
        var selectedKeychains = PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.SelectedKeychains;
        UpdateDisplay();

        Singleton<GameplayManager>.GetInstance().OnKeychainsChanged += GameplayKeychainsUI_KeychainsChanged;
    }

    private void OnDestroy()
    {
        Singleton<GameplayManager>.GetInstance().OnKeychainsChanged -= GameplayKeychainsUI_KeychainsChanged;
    }

    private void GameplayKeychainsUI_KeychainsChanged()
    {
        UpdateDisplay();
    }

    public void UpdateDisplay()
    {
        Keychain[] allKeychainsInGame = GameManager.Instance.GameConfig.Keychains;
        var selectedKeychains = Singleton<GameplayManager>.GetInstance().CurrentKeychains;

        // Example: if no keychain is unlocked or unlockable, the title and hint both stay hidden;
        // once one is, the title shows, and the hint shows only while nothing is selected.
        bool shouldShowNoSelectedKeychainsPanel = allKeychainsInGame.Any(x => x.CanBeUnlocked || x.Unlocked);
        if (keychainsSelectTutorialHint != null)
        {
            keychainsSelectTutorialHint.gameObject.SetActive(shouldShowNoSelectedKeychainsPanel && selectedKeychains.Count == 0);
        }
        
        if (title != null)
        {
            title.gameObject.SetActive(shouldShowNoSelectedKeychainsPanel);
        }
        
        // Instantiate keychains pool.
        keychainItemsPool.PrepareInstances(selectedKeychains.Count);

        // Enable appropriate amount of instances.
        for (int i = 0; i < keychainItemsPool.Instances.Count; i++)
        {
            // Instances beyond the selection count are disabled, so if the pool holds 3 and 1
            // keychain is selected, items 1 and 2 are hidden.
            keychainItemsPool.Instances[i].gameObject.SetActive(i < selectedKeychains.Count);
        }

        // Set the keychains.
        for (int i = 0; i < selectedKeychains.Count; i++)
        {
            keychainItemsPool.Instances[i].SetKeychain(selectedKeychains[i]);
        }
    }

    public void Show()
    {
        entryAnimation.Show();
    }

    public void Hide()
    {
        entryAnimation.Hide();
    }

    public void HideInstant()
    {
        entryAnimation.HideInstant();
    }
}
