namespace MibeNo.UI.ScreensManagement
{
    /// <summary>
    /// A menu screen that can be put on a ScreenManager's stack. The stack only compares screens by
    /// reference; what a screen does when covered, uncovered or closed is given by the
    /// IScreenStackBehaviour it is pushed with.
    /// </summary>
    public interface IScreen
    {
    }
}
