/*
 * Builds controller navigation for a two-column list of mappings in settings. Start gathers the
 * buttons under each left and right column object, including inactive ones, and turns off mouse
 * navigation for them. It then links each button to the button in the same row of the other side,
 * and chains consecutive column groups on the same side end to start.
 */
using System;
using System.Linq;
using UnityEngine;

public class MappingsSection : MonoBehaviour
{
	[SerializeField] private SettingsNavigation settingsNavigation;
	[SerializeField] private HintsPanelController hintsPanelController;
	[SerializeField] private GameObject[] leftColumns;
	[SerializeField] private GameObject[] rightColumns;

	private void Start()
	{
		var leftColumns = this.leftColumns.Select(c => c.GetComponentsInChildren<IButton>(true)).ToArray();
		var rightColumns = this.rightColumns.Select(c => c.GetComponentsInChildren<IButton>(true)).ToArray();

		var left = leftColumns.SelectMany(c => c).ToArray();
		var right = rightColumns.SelectMany(c => c).ToArray();
		var all = left.Concat(right).ToArray();

		foreach (var button in left.Concat(right))
		{
			settingsNavigation.DisableMouseNavigationFor(button);
		}

		for (int i = 0; i < left.Length; i++)
		{
			// Clamping sends extra rows to the last button of the shorter side. With 5 left and 3
			// right buttons, left rows 3 and 4 both cross to right[2].
			settingsNavigation.AddCrossTransition(left[i], right[Mathf.Min(i, right.Length - 1)]);
		}

		for (int i = 0; i < right.Length; i++)
		{
			settingsNavigation.AddCounterCrossTransition(right[i], left[Mathf.Min(i, left.Length - 1)]);
		}

		// Links the last button of each group to the first button of the next group, both ways, so
		// next and previous cross group boundaries. Three groups give two links in each direction.
		for (int i = 0; i < leftColumns.Length - 1; i++)
		{
			settingsNavigation.AddCustomNextTransition(leftColumns[i].Last(), leftColumns[i+1].First());
			settingsNavigation.AddCustomPreviousTransition(leftColumns[i+1].First(), leftColumns[i].Last());
		}

		for (int i = 0; i < rightColumns.Length - 1; i++)
		{
			settingsNavigation.AddCustomNextTransition(rightColumns[i].Last(), rightColumns[i+1].First());
			settingsNavigation.AddCustomPreviousTransition(rightColumns[i+1].First(), rightColumns[i].Last());

		}

		var prevIndex = Array.IndexOf(all, left[0]) - 1;
		if (prevIndex != -1)
		{
			var previousButton = all[prevIndex];
			settingsNavigation.AddCustomNextTransition(previousButton, left[0]);
			settingsNavigation.AddCustomPreviousTransition(left[0], previousButton);
			settingsNavigation.AddCustomPreviousTransition(right[0], previousButton);
		}

		var nextIndex = Array.IndexOf(all, right.Last()) + 1;
		if (nextIndex < all.Length)
		{
			var nextButton = all[nextIndex];
			settingsNavigation.AddCustomNextTransition(left.Last(), nextButton);
			settingsNavigation.AddCustomPreviousTransition(nextButton, left.Last());
			settingsNavigation.AddCustomPreviousTransition(nextButton, right.Last());
		}
	}
}
