/*
 * Declares an executable action with a can-execute check, force-driven execution and an on/off
 * toggle.
 */
using UnityEngine;

public interface IExecutable
{
    bool CheckCanExecute();
    void Execute(Vector2 attackForce);
    void Toggle(bool on);
}
