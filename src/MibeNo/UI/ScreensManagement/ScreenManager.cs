/*
 * Keeps a stack of open screens, each paired with the behaviour that receives stack notifications
 * and an optional back action. Pushing tells the current top that it is covered; popping the top
 * tells the newly exposed screen that it is uncovered. Back requests go only to the top screen's
 * action. ForceCloseAll empties the stack, calling ForceClose on each entry from top to bottom.
 */
using System;
using System.Collections.Generic;

namespace MibeNo.UI.ScreensManagement
{
    public class ScreenManager
    {
        private readonly Stack<ScreenData> screensStack = new Stack<ScreenData>();

        private bool enabled = true;

        public IScreen ActiveScreen => screensStack.Count > 0 ? screensStack.Peek().Screen : null;

        /// <summary>
        /// Any screen other than the top, or any call on an empty stack, leaves the stack unchanged
        /// and sends no notification.
        /// </summary>
        public void PopScreen(IScreen screen)
        {
            // Pop if active screen is passed
            if (screensStack.Count > 0 && screensStack.Peek().Screen == screen)
            {
                screensStack.Pop();

                // Notify about screen uncovering
                if (screensStack.Count > 0)
                {
                    screensStack.Peek().ScreenBehaviour.OnUncovered();
                }
            }
        }

        /// <summary>
        /// No duplicate check is made, so the same screen can sit in the stack more than once.
        /// </summary>
        public void PushScreen(IScreen screen, IScreenStackBehaviour screenBehaviour, Action backAction = null)
        {
            // Notify about screen covering
            if (screensStack.Count > 0)
            {
                screensStack.Peek().ScreenBehaviour.OnCoveredByOtherScreen();
            }

            screensStack.Push(new ScreenData(screen, screenBehaviour, backAction));
        }

        public void SendBackRequest()
        {
            if (screensStack.Count > 0)
            {
                // Nothing happens if the top screen was pushed without a back action; the stack is
                // not popped here either way.
                screensStack.Peek().BackAction?.Invoke();
            }
        }

        public void ForceCloseAll()
        {
            // Each entry is popped before its ForceClose runs, and no covered or uncovered
            // notifications are sent while clearing.
            while (screensStack.TryPop(out ScreenData screenData))
            {
                screenData.ScreenBehaviour.ForceClose();
            }
        }

        private class ScreenData
        {
            public IScreen Screen { get; }
            public IScreenStackBehaviour ScreenBehaviour { get; }
            public Action BackAction { get; }

            public ScreenData(IScreen screen, IScreenStackBehaviour screenBehaviour, Action backAction)
            {
                Screen = screen;
                ScreenBehaviour = screenBehaviour;
                BackAction = backAction;
            }
        }
    }
}
