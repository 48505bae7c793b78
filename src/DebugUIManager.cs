/*
 * Keeps debug screens registered in groups and cycles through a group's screens each time that
 * group's input action fires. Only one screen is tracked as shown, across all groups. A toggle
 * hides it and shows the next screen in the group whose CanShow returns true, or leaves none
 * shown. Screens registered without a group go to the analytic group. SimpleScreen lets callers
 * build a screen from three delegates.
 */
using System;
using System.Collections.Generic;
using MibeNo.Debugging;
using UnityEngine;
using Utility;

public class DebugUIManager : Singleton<DebugUIManager>
{
    /// <summary>
    /// Has no members; each instance works only as a dictionary key, by reference.
    /// </summary>
    public class DebugGroup
    {
    }

    public interface IScreen
    {
        bool CanShow();
        void Show();
        void Hide();
    }

    public class SimpleScreen : IScreen
    {
        private readonly Func<bool> canShow;
        private readonly Action show;
        private readonly Action hide;

        public SimpleScreen(Func<bool> canShow, Action show, Action hide)
        {
            this.canShow = canShow;
            this.show = show;
            this.hide = hide;
        }

        public bool CanShow()
        {
            return canShow();
        }

        public void Show()
        {
            show();
        }

        public void Hide()
        {
            hide();
        }
    }

    public static DebugGroup InteractiveDebugGroup = new();
    public static DebugGroup AnalyticDebugGroup = new();

    private Dictionary<DebugGroup, List<IScreen>> groupMapToScreens = new();
    /// <summary>
    /// Shared by all groups, so a toggle in one group hides a screen shown from another.
    /// </summary>
    private IScreen currentScreen;

    private void Start()
    {
        Singleton<InputManager>.GetInstance().InputMaster.Debug.SwitchInteractiveDebugScreen.performed += ToggleInteractiveDebugScreen_performed;
        Singleton<InputManager>.GetInstance().InputMaster.Debug.SwitchAnalyticalDebugScreen.performed += ToggleAnalyticalDebugScreen_performed;
    }

    private void ToggleInteractiveDebugScreen_performed(UnityEngine.InputSystem.InputAction.CallbackContext obj)
    {
        ToggleScreen(GetGroupScreens(InteractiveDebugGroup));
    }

    private void ToggleAnalyticalDebugScreen_performed(UnityEngine.InputSystem.InputAction.CallbackContext obj)
    {
        ToggleScreen(GetGroupScreens(AnalyticDebugGroup));
    }

    private void ToggleScreen(IReadOnlyList<IScreen> screens)
    {
        if (screens.Count == 0)
        {
            return;
        }

        // With debugging disabled, a toggle only hides whatever is currently shown.
        if (!DebugSettings.DebugEnabled())
        {
            currentScreen?.Hide();
            currentScreen = null;

            return;
        }

        // Whenever something is shown and this group has exactly one screen, the toggle only hides
        // it. This happens even if the shown screen came from another group.
        if (currentScreen != null && screens.Count == 1)
        {
            currentScreen.Hide();
            currentScreen = null;

            return;
        }

        IScreen revealingScreen = currentScreen;

        // Advances from the current screen until GetNextItem returns a screen whose CanShow is
        // true, or returns null.
        do
        {
            revealingScreen = CollectionsUtility.GetNextItem(screens, revealingScreen);
        }
        while (revealingScreen != null && !revealingScreen.CanShow());

        // No showable screen was reached, so nothing stays shown.
        if (revealingScreen == null)
        {
            currentScreen?.Hide();
            currentScreen = null;

            return;
        }

        if (currentScreen != null)
        {
            currentScreen.Hide();
        }

        revealingScreen.Show();
        currentScreen = revealingScreen;
    }

    public void RegisterScreen(IScreen screen, DebugGroup group = null)
    {
        if (group == null)
        {
            group = GetDefaultGroup();
        }

        if (!groupMapToScreens.ContainsKey(group))
        {
            groupMapToScreens[group] = new List<IScreen>();
        }

        groupMapToScreens[group].Add(screen);
    }

    public void UnregisterScreen(IScreen screen)
    {
        foreach (List<IScreen> screens in groupMapToScreens.Values)
        {
            // The group is not passed in, so the screen is removed from every group's list.
            screens.Remove(screen);
        }

        if (currentScreen == screen)
        {
            screen.Hide();
            currentScreen = null;
        }
    }

    private IReadOnlyList<IScreen> GetGroupScreens(DebugGroup group)
    {
        // An unknown group gets an empty list, so ToggleScreen sees a count of zero and returns.
        if (!groupMapToScreens.ContainsKey(group))
        {
            groupMapToScreens[group] = new List<IScreen>();
        }

        return groupMapToScreens[group];
    }

    private DebugGroup GetDefaultGroup()
    {
        return AnalyticDebugGroup;
    }
}
