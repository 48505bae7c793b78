/*
 * Implements the stack notifications by calling delegates given to the constructor, so a screen
 * can react to being covered, uncovered or force-closed without a class of its own. Any delegate
 * may be null, and that notification is then ignored.
 */
using System;

namespace MibeNo.UI.ScreensManagement
{
    public class SimpleScreenStackBehaviour : IScreenStackBehaviour
    {
        private readonly Action onCoveredByOtherScreen;
        private readonly Action onUncovered;
        private readonly Action forceClose;

        public SimpleScreenStackBehaviour(Action onCoveredByOtherScreen, Action onUncovered, Action forceClose)
        {
            this.onCoveredByOtherScreen = onCoveredByOtherScreen;
            this.onUncovered = onUncovered;
            this.forceClose = forceClose;
        }

        public void OnCoveredByOtherScreen()
        {
            onCoveredByOtherScreen?.Invoke();
        }

        public void OnUncovered()
        {
            onUncovered?.Invoke();
        }

        public void ForceClose()
        {
            forceClose?.Invoke();
        }
    }
}
