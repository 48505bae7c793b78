/*
 * Base for a desktop icon that displays whatever input binding it is given.
 */
using InputActionsSystem;
using UnityEngine;

public abstract class DesktopBindingIcon : MonoBehaviour
{
    public abstract void SetBinding(IInputAction binding);
}
