/*
 * Shows a text panel, rebuilt every frame, with the bound player's in-progress timed and
 * interruptable action names and a short history of interrupts. Bind supplies the CharacterActions
 * source that Update reads and subscribes OnInterrupt to it; Unbind, which also runs on destroy,
 * removes that subscription. Each section is padded to a fixed number of lines so the panel layout
 * does not jump.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MibeNo.CharacterActionsSystem;
using TMPro;
using UnityEngine;
using MibeNo.MovementSystems;

public class CharacterActionsDebug : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI debugInfoText;

    // Only for player
    private CharacterActions characterActions;

    /// <summary>
    /// Interrupt history, oldest first; AddMessage keeps at most five entries by dropping the
    /// oldest when a sixth arrives.
    /// </summary>
    private Queue<string> messages = new();

    private void OnDestroy() => Unbind();

    private void Update()
    {
        var timedActions = characterActions.TimedActions.Where(x => x.IsInProgress());
        var interactableActions = characterActions.InterruptableActions.Where(x => x.IsInProgress());

        StringBuilder sb = new StringBuilder();
        sb.AppendLine("PLAYER ACTIONS");
        sb.AppendLine("Timed actions:");

        AddLinesConstantAmount(sb, 3, timedActions.Select(x => $" {x.Name}").ToArray());

        sb.AppendLine("Interruptable actions:");

        AddLinesConstantAmount(sb, 3, interactableActions.Select(x => $" {x.Name}").ToArray());

        sb.AppendLine("History:");

        AddLinesConstantAmount(sb, 5, messages.ToArray());

        debugInfoText.text = sb.ToString();
    }

    public void Bind(Player player)
    {
        characterActions = player.GetComponentInChildren<CharacterActions>();
        characterActions.OnInterrupt += OnInterrupt;
    }

    public void Unbind()
    {
        if (characterActions != null)
        {
            characterActions.OnInterrupt -= OnInterrupt;
        }
    }

    /// <summary>
    /// Sorts the given array in place, alphabetically, then writes exactly amount lines: surplus
    /// entries are cut and missing ones become blank lines. With amount 3 and two names, it writes
    /// both names and one empty line. The history array is sorted too, so history shows in
    /// alphabetical order.
    /// </summary>
    private void AddLinesConstantAmount(StringBuilder stringBuilder, int amount, string[] lines)
    {
        Array.Sort(lines);
        for (int i = 0; i < amount; i++)
        {
            // GetUpperBound(0) is Length - 1, so an empty array gives -1 and every row is blank.
            if (i <= lines.GetUpperBound(0))
            {
                stringBuilder.AppendLine(lines[i]);
            }
            else
            {
                stringBuilder.AppendLine();
            }
        }
    }

    private void OnInterrupt(ICharacterAction action, IReadOnlyList<ICharacterAction> list)
    {
        // Records only interrupts that actually cancelled something; a null action prints an empty
        // name before "interrupted".
        if (list.Count > 0)
        {
            AddMessage($" {action?.Name} interrupted {string.Join(", ", list.Select(x => x.Name))}");
        }
    }

    private void AddMessage(string message)
    {
        messages.Enqueue(message);
        if (messages.Count > 5)
        {
            messages.Dequeue();
        }
    }
}
