/*
 * Fills a description panel from a Keychain: its localized name, a chapter-level label for its
 * target level, and then either its description and icon or, when locked, its unlock condition and
 * a lock marker. Passing null clears every field. Start does that when nothing was set first, so
 * the panel opens blank.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using TMPro;

public class KeychainDescription : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI title;
	[SerializeField] private TextMeshProUGUI description;
	[SerializeField] private Image icon;
	[SerializeField] private GameObject lockedIcon;
	[SerializeField] private TextMeshProUGUI targetLevel;
	
	[SerializeField] private LocalizedString levelLString;
	[SerializeField] private LocalizedString notAvailableInDemoLString;

	private Keychain keychain;
	
	
	/// <summary>
	/// Blanks the panel only if no keychain was assigned before the first frame; an earlier
	/// SetKeychain call with a keychain is kept.
	/// </summary>
	private void Start()
	{
		if (keychain == null)
		{
			SetKeychain(null, false);
		}
	}
	
	public void SetKeychain(Keychain keychain, bool locked)
	{
		this.keychain = keychain;
		if (keychain != null)
		{
			title.GetComponent<LocalizeStringEvent>().StringReference = keychain.LocalizedName;
			if (keychain.TargetLevel != null)
			{
				// Both numbers are one-based: level index 2 in chapter index 2 shows as 3-3 after
				// the localized level word. If the chapter is not in GameManager's list, IndexOf
				// gives -1 and the label starts with 0.
				int chapterIndex = GameManager.Instance.Chapters.ToList().IndexOf(keychain.TargetLevel.Chapter);
				int levelIndex = System.Array.IndexOf(keychain.TargetLevel.Chapter.GetLevels(), keychain.TargetLevel);
				targetLevel.text = $"{levelLString.GetLocalizedString()}: {chapterIndex + 1}-{levelIndex + 1}";
			}
			else
			{
				targetLevel.text = $"<unassigned level>";
			}
			
			if (locked)
			{
				if (keychain.AssignedUnlockCondition)
				{
					description.GetComponent<LocalizeStringEvent>().StringReference = keychain.LocalizedUnlockCondition;
				}
				else
				{
					description.text = "<no assigned unlock condition>";
					description.GetComponent<LocalizeStringEvent>().StringReference = null;
				}
				
				icon.enabled = false;
				lockedIcon.gameObject.SetActive(true);
			}
			else
			{
				description.GetComponent<LocalizeStringEvent>().StringReference = keychain.LocalizedDescription;
				icon.enabled = true;
				icon.sprite = keychain.Icon;
				lockedIcon.gameObject.SetActive(false);
			}
		}
		else
		{
			title.GetComponent<LocalizeStringEvent>().StringReference = null;
			title.text = "";
			description.GetComponent<LocalizeStringEvent>().StringReference = null;
			description.text = "";
			icon.enabled = false;
			lockedIcon.gameObject.SetActive(false);
			targetLevel.text = "";
		}
	}
}
