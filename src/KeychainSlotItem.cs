/*
 * A slot that shows one of three states: a keychain's icon and localized name, an empty state, or
 * a locked overlay naming the chapter that unlocks it. SetKeychain and SetLocked each set the
 * state and then redraw through UpdateUI, and SetLocked drops any keychain. Hover state comes from
 * a PointerEvents component added in Start.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using MibeNo;
using TMPro;
using UnityEngine.EventSystems;

public class KeychainSlotItem : MonoBehaviour
{
	[SerializeField] private Image icon;
	[SerializeField] private TextMeshProUGUI keychainName;
	
	[SerializeField] private GameObject lockedOverlay;
	[SerializeField] private TextMeshProUGUI unlockRequirementText;

	[SerializeField] private LocalizedString chapterLString;
	
	private PointerEvents pointerEvents;
	
	private bool locked;
	
	public Keychain Keychain { get; private set; }
	
	private Chapter unlockChapter;
	
	public bool Locked => locked;
	
	public event Action OnHoverStart;
	public event Action OnHoverEnd;
	
	public bool Hovered { get; private set; }
	
	
	private void Start()
	{
		// Blanks the slot only if neither SetKeychain with a keychain nor SetLocked ran before
		// Start.
		if (Keychain == null && !locked)
		{
			SetKeychain(null);
		}
		
		pointerEvents = gameObject.AddComponent<PointerEvents>();
		pointerEvents.OnEnter += _ =>
		{
			Hovered = true;
			OnHoverStart?.Invoke();
		};
		
		pointerEvents.OnExit += _ =>
		{
			Hovered = false;
			OnHoverEnd?.Invoke();
		};
	}
	
	public void SetKeychain(Keychain keychain)
	{
		Keychain = keychain;
		locked = false;
		UpdateUI();
	}
	
	public void SetLocked(Chapter unlockChapter)
	{
		Keychain = null;
		locked = true;
		this.unlockChapter = unlockChapter;
		UpdateUI();
	}
	
	private void UpdateUI()
	{
		lockedOverlay.gameObject.SetActive(locked);
		unlockRequirementText.gameObject.SetActive(locked);
		// With a null chapter the requirement text stays visible but keeps its previous content.
		if (locked && unlockChapter != null)
		{
			// Chapter numbers are one-based: Index 0 shows as the localized chapter word followed
			// by 1.
			unlockRequirementText.text = $"{chapterLString.GetLocalizedString()} {unlockChapter.Index + 1}";
		}
		
		if (locked)
		{
			keychainName.gameObject.SetActive(false);
			icon.enabled = false;
		}
		else
		{
			keychainName.gameObject.SetActive(true);
			if (Keychain == null)
			{
				keychainName.GetComponent<LocalizeStringEvent>().StringReference = null;
				keychainName.text = "";
				icon.enabled = false;
			}
			else
			{
				keychainName.GetComponent<LocalizeStringEvent>().StringReference = Keychain.LocalizedName;
				icon.enabled = true;
				icon.sprite = Keychain.Icon;
			}
		}
	}
}
