/*
 * Singleton that drives the full-screen background entry animation used between screens.
 * TransitionOut shows the cover and TransitionIn hides it, while ShowCovered and ShowUncovered
 * jump to either state at once. In play mode the parameterless overloads also appear as inspector
 * buttons.
 */
using MibeNo.UI.Animations;
using NaughtyAttributes;
using System;

public class ScreenTransitionsManager : Singleton<ScreenTransitionsManager>
{
    [UnityEngine.SerializeField]
    private EntryAnimation background;

    [Button(enabledMode: EButtonEnableMode.Playmode)]
    public void TransitionOut()
    {
        TransitionOut(null);
    }

    public void TransitionOut(Action onFinished)
    {
        background.Show(onFinished);
    }

    public void TransitionOut(float duration)
    {
        background.Show(duration, null);
    }

    [Button(enabledMode: EButtonEnableMode.Playmode)]
    public void TransitionIn()
    {
        background.Hide();
    }

    public void ShowCovered()
    {
        background.ShowInstant();
    }

    public void ShowUncovered()
    {
        background.HideInstant();
    }
}
