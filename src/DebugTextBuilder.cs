/*
 * Collects lines of debug text with indentation and right alignment, and Build joins them with
 * newlines. Rich-text tags, such as the colour tags made by CreateNumberString, are stripped when
 * measuring. Padding therefore aligns the visible characters rather than the markup.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public class DebugTextBuilder
{
    /// <summary>
    /// Padding is stored with each line, but Build only writes Text.
    /// </summary>
    private class LineData
    {
        public string Text { get; }
        public int Padding { get; }

        public LineData(string text, int padding)
        {
            Text = text;
            Padding = padding;
        }
    }

    private List<LineData> lines = new();

    private int indentLevel;
    private int indentLength = 2; 

    public void AppendLine()
    {
        lines.Add(new LineData("", 0));
    }

    public void AppendLine(string line, int padding = 0)
    {
        int indent = indentLevel * indentLength;

        string strippedLine = StripTags(line);
        // PadLeft counts tag characters, so the tags' length is added to the width. For example,
        // "<b>ab</b>" (9 chars, 2 visible) with padding 5 is padded to 12, giving three leading
        // spaces and a visible width of 5.
        string adjustedLine = line.PadLeft(padding + (line.Length - strippedLine.Length));

        string fullLine = new string(' ', indent) + adjustedLine;
        lines.Add(new LineData(fullLine, padding));
    }

    public void AppendNumberLine(string label, double value, bool isDifference = false, int totalWidth = 35)
    {
        string formattedNumber = CreateNumberString(value, isDifference);

        string strippedNumber = StripTags(formattedNumber);

        // The number is right-aligned so that the label, ": " and the visible number fill
        // totalWidth. For example, label "Speed" with "1.500" pads to 28, leaving 23 spaces and a
        // visible total of 35.
        string line = label + ": " + formattedNumber.PadLeft(totalWidth - (label.Length + 2) + (formattedNumber.Length - strippedNumber.Length));
        AppendLine(line);
    }

    public void AppendValueLine(string label, object value, int totalWidth = 35)
    {
        string strValue = value.ToString();
        // Math.Max keeps the width at zero or above when the label is wider than totalWidth. The
        // value is not adjusted for tags here.
        string line = label + ": " + strValue.PadLeft(Math.Max(0, totalWidth - (label.Length + 2)));
        AppendLine(line);
    }

    public void IncreaseIndent()
    {
        indentLevel++;
    }

    public void DecreaseIndent()
    {
        // The indent level is clamped at zero, so extra decreases have no effect.
        indentLevel = Mathf.Max(0, indentLevel - 1);
    }

    public string CreateNumberString(double number, bool isDifference = false)
    {
        if (isDifference)
        {
            // Two-section format: zero and positives get "+", negatives "-", each with three
            // decimals. Values of zero or more are tinted with the first colour.
            string formatted = number.ToString("+0.000;-0.000");
            string color = number >= 0 ? "#DFD" : "#FDD";
            return $"<color={color}>{formatted}</color>";
        }
        else
        {
            return number.ToString("0.000");
        }
    }

    public string Build()
    {
        StringBuilder result = new StringBuilder();
        foreach (var line in lines)
        {
            result.AppendLine(line.Text);
        }

        return result.ToString();
    }

    private string StripTags(string text)
    {
        // The lazy match removes each tag on its own, not everything from the first "<" to the
        // last ">".
        return Regex.Replace(text, "<.*?>", string.Empty);
    }
}
