/*
 * Shared colors that the level tools use to draw dialogue triggers, interaction areas and event
 * connections.
 */
using UnityEngine;

public static class LevelToolsColors
{
    public static Color DialogueTriggerColor { get; } = new Color(245f / 255f, 245f / 255f, 66f / 255f);

    public static Color InteractionAreaColor { get; } = Color.Lerp(Color.blue, Color.cyan, 0.5f);
    public static Color EventConnectionColor { get; } = Color.Lerp(Color.white, Color.green, 0.2f);
}
