namespace MibeNo.UI.ScreensManagement
{
    //For behaviours that should finish when their screens are stacked instead of destroyed
    public interface IScreenStackBehaviour
    {
        /// <summary>
        /// Covered and uncovered come in pairs; ForceClose ends the behaviour directly.
        /// </summary>
        void OnCoveredByOtherScreen();
        void OnUncovered();
        void ForceClose();
    }
}
