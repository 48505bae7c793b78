/*
 * Debug screen, registered with DebugUIManager, that lists every keychain in the game config with
 * lock and unlock buttons and a live status line. Start takes one pooled row per keychain and
 * wires that row's buttons and name. Update rewrites the status text of every row each frame, but
 * only while the panel is visible. Show and Hide only toggle the content object.
 */
using System.Collections.Generic;
using MibeNo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class KeychainsDebug : MonoBehaviour, DebugUIManager.IScreen
{
    [SerializeField] private GameObject content;
    [SerializeField] private FieldPool<KeychainsDebugKeychainItem> keychainItemPool;

    private List<KeychainsDebugKeychainItem> keychainItems = new List<KeychainsDebugKeychainItem>();
	
    private void Start ()
    {
        // The panel starts hidden and appears only when the debug manager calls Show.
        content.gameObject.SetActive(false);
        
        Singleton<DebugUIManager>.GetInstance().RegisterScreen(this, DebugUIManager.InteractiveDebugGroup);

        var keychains = GameManager.Instance.GameConfig.Keychains;
        
        // The loop below reads Instances[i] for every keychain index, so the pool must hold at
        // least as many instances as there are keychains.
        keychainItemPool.PrepareInstances(GameManager.Instance.GameConfig.Keychains.Length);

        for (var i = 0; i < keychains.Length; i++)
        {
            var keychain = keychains[i];
            var keychainItem = keychainItemPool.Instances[i];
            
            keychainItem.keychain = keychain;
            
            // The lambdas capture keychain, which is declared inside the loop, so each row's
            // buttons act on that row's own keychain.
            keychainItem.lockBtn.onClick.AddListener(() => keychain.Lock());
            keychainItem.unlockBtn.onClick.AddListener(() => keychain.Unlock());
            
            keychainItem.nameText.text = keychain.ID;
            
            keychainItems.Add(keychainItem);
        }
    }

    private void Update()
    {
        // Skips rebuilding the strings while the panel is hidden.
        if (!content.gameObject.activeInHierarchy)
            return;

        foreach (var keychainItem in keychainItems)
        {
            keychainItem.descriptionText.text = $"Unlocked: {GetLockStateString(keychainItem.keychain.Unlocked)} " +
                                                $"Noticed: {keychainItem.keychain.Noticed}";
        }
    }

    private string GetLockStateString(bool unlocked)
    {
        // For example, true produces "<color=green>True</color>", a rich-text tag that the
        // TextMeshPro field renders in colour.
        var lockColor = unlocked ? "green" : "red";
        return $"<color={lockColor}>{unlocked}</color>";
    }

    public bool CanShow() => true;

    public void Show()
    {
        content.gameObject.SetActive(true);
    }
    
    public void Hide()
    {
        content.gameObject.SetActive(false);
    }
}
