/*
 * Shows a binding as its display string in a text field instead of as a sprite.
 */
using InputActionsSystem;
using TMPro;
using UnityEngine;

public class DesktopBindingIconSkill : DesktopBindingIcon
{
    [SerializeField] private TextMeshProUGUI text;

    public override void SetBinding(IInputAction binding)
    {
        text.text = binding.GetDisplayString();
    }
}
