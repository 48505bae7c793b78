/*
 * Shows sparring progress as three text lines, kept hidden until the sparring session has started
 * and refreshed on every change.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SparringUI : MonoBehaviour
{
    [SerializeField] private Sparring sparring;
    [SerializeField] private GameObject content;
    [SerializeField] private TextMeshProUGUI questsText;

    private void Start()
    {
        content.SetActive(false);

        // Covers a Sparring that was already activated before this Start ran, since onStarted
        // would not fire again.
        if (sparring.Started)
        {
            Show();
        }

        sparring.onStarted += Show;
        sparring.onChanged += UpdateQuestsText;
    }

    private void Show()
    {
        content.gameObject.SetActive(true);
        UpdateQuestsText();
    }

    private void UpdateQuestsText()
    {
        // Blocks and combinations show their in-a-row counts alongside the required count, for
        // example "2 / 3".
        List<string> questTexts = new List<string>
        {
            $"Perform {sparring.RequiredLightAttacks} attacks in a row: {sparring.LightAttacksInARow} / {sparring.RequiredLightAttacks}",
            $"Perform {sparring.RequiredBlocks} blocks in a row: {sparring.BlocksInARow} / {sparring.RequiredBlocks}",
            $"Perform {sparring.RequiredCombinations} attack + block combinations in a row: {sparring.CombinationsInARow} / {sparring.RequiredCombinations}"
        };

        questsText.text = string.Join("\n\n", questTexts);
    }
}
