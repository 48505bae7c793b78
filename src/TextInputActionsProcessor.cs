using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using InputActionsSystem;
using UnityEngine;

/// <summary>
/// Turns input placeholders in a text, such as &lt;input-icon name="UI_CalibrationInput"&gt;,
/// into the glyph of that action for the current control scheme. The name is the action's
/// property on InputActionsHandler (or its ActionID). An action without a glyph shows its binding's
/// name in brackets.
/// </summary>
public class TextInputActionsProcessor : MonoBehaviour
{
    private static readonly Regex InputIconTag =
        new Regex("<input-icon\\s+name\\s*=\\s*\"(?<name>[^\"]*)\"\\s*/?>", RegexOptions.Compiled);

    public string Process(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        InputActionsHandler actions = Singleton<InputManager>.GetInstance().ActionsHandler;

        return InputIconTag.Replace(text, match =>
        {
            string actionName = match.Groups["name"].Value;
            IInputAction action = FindAction(actions, actionName);

            if (action == null)
            {
                Debug.LogWarning($"No input action named '{actionName}' for an input icon.");
                return actionName;
            }

            SpriteAssetGlyphData glyph = action.GetSpriteAssetGlyphData();
            if (glyph != null && glyph.SpriteAsset != null && !string.IsNullOrEmpty(glyph.GlyphName))
            {
                return $"<sprite=\"{glyph.SpriteAsset.name}\" name=\"{glyph.GlyphName}\">";
            }

            return $"[{action.GetDisplayString()}]";
        });
    }

    private static IInputAction FindAction(InputActionsHandler actions, string actionName)
    {
        PropertyInfo property = typeof(InputActionsHandler).GetProperty(actionName, BindingFlags.Public | BindingFlags.Instance);
        if (property != null && typeof(IInputAction).IsAssignableFrom(property.PropertyType))
        {
            return (IInputAction)property.GetValue(actions);
        }

        return actions.AllActions.FirstOrDefault(x => x.ActionID == actionName);
    }
}
