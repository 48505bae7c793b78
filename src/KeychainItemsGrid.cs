/*
 * Lays out keychain tiles in a grid. It sizes a pooled set of KeychainItem instances to the
 * keychain count and hides the extras. It then refreshes the controller's and the navigation's
 * button lists and links vertically adjacent tiles for navigation. The hover helpers pick a tile
 * for the navigation to focus, and a missing match is passed on as null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MibeNo.Utility;
using MibeNo.UI;

public class KeychainItemsGrid : MonoBehaviour
{
	[SerializeField] private FieldPool<KeychainItem> itemsPool;

	[SerializeField] private KeychainItemsController itemsController;
	[SerializeField] private KeychainItemsNavigation navigation;
	
	[SerializeField] private GridLayoutGroup gridLayout;
	
	
	public IReadOnlyList<KeychainItem> Items => navigation.Buttons;
	
	
	public void InitInputs(InputsDispatcher inputsDispatcher, object inputsContextOwner)
	{
		navigation.InitInputs(inputsDispatcher, inputsContextOwner, true);
	}
	
	public void SetKeychains(IReadOnlyList<Keychain> keychains)
	{
		itemsPool.PrepareInstances(keychains.Count);
		for (int i = 0; i < itemsPool.Instances.Count; i++)
		{
			itemsPool.Instances[i].gameObject.SetActive(i < keychains.Count);
		}
		
		itemsController.FindButtons();
		navigation.FindButtons();
		
		int rows = gridLayout.constraintCount;
		
		// Items are split into constraintCount rows of equal width: 10 buttons over 3 rows gives
		// ceil(10/3)=4 per row, indexed 0-3, 4-7 and 8-9.
		int maxItemsPerRow = Mathf.CeilToInt((float)navigation.Buttons.Count / rows);
		KeychainItem GetRowItem(int row, int index)
		{
			int itemIndex = row * maxItemsPerRow + index;
			if (itemIndex >= navigation.Buttons.Count)
			{
				return null;
			}
			return navigation.Buttons[itemIndex];
		}
		
		// The last row has no row below it, and a tile missing from a shorter next row comes back
		// null and gets no link.
		for (int i = 0; i < gridLayout.constraintCount - 1; i++)
		{
			for (int j = 0; j < maxItemsPerRow; j++)
			{
				KeychainItem rowItem = GetRowItem(i, j);
				KeychainItem nextRowItem = GetRowItem(i + 1, j);
				
				if (nextRowItem != null)
				{
					navigation.AddCrossTransition(rowItem, nextRowItem);
					navigation.AddCounterCrossTransition(nextRowItem, rowItem);
				}
			}
		}
	}

	public void HoverFirstUnlocked()
	{
		navigation.HoverButton(Items.FirstOrDefault(x => !x.Locked));
	}

	public void HoverKeychain(Keychain targetKeychain)
	{
		navigation.HoverButton(Items.FirstOrDefault(x => x.Keychain == targetKeychain));
	}
	
	public void EnableNavigation() => navigation.Enable();
	public void DisableNavigation() => navigation.Disable();
}
