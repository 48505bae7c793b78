/*
 * Shows the latest input delays as a stack of pooled rows with the newest on top, recycling one
 * row more than MaxRows so that five stay visible while the one pushed to the bottom pops out.
 */
using System.Collections.Generic;
using System.Linq;
using MibeNo.Utility;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public class InputDelaysUI : MonoBehaviour
{
	[SerializeField] private FieldPool<InputDelayRow> rowsPool = null;

	private LinkedList<InputDelayRow> rowsToUse = new LinkedList<InputDelayRow>();

	private int MaxRows => 5;

	private void Start()
	{
		rowsPool.PrepareInstances(MaxRows + 1);
		rowsToUse.AddRange(rowsPool.Instances);
		foreach (var row in rowsToUse)
		{
			row.gameObject.SetActive(false);
		}
	}

	public void Clear()
	{
		rowsPool.PrepareInstances(0);
	}

	public void AddInputDelay(float delay)
	{
		// Rows rotate through this list: the least recently used one at the front is reused and
		// moved to the back.
		InputDelayRow row = rowsToUse.First.Value;
		rowsToUse.RemoveFirst();
		rowsToUse.AddLast(row);

		row.gameObject.SetActive(true);
		row.transform.SetAsFirstSibling();

		row.SetValue(delay);
		row.PopIn();

		// Pop out row that is about to be overwritten (oldest one)
		InputDelayRow rowToPopOut = rowsToUse.FirstOrDefault(x => x.gameObject.activeInHierarchy && x.transform.GetSiblingIndex() == MaxRows);
		if (rowToPopOut != null)
		{
			rowToPopOut.PopOut();
		}
	}
}
