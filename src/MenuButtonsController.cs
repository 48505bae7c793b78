/*
 * Menu button controller that exits the chosen button with its selected animation and every other
 * button with the normal one, and on restart brings all buttons back with no selection.
 */
using System.Linq;
using Utility;

public class MenuButtonsController : BaseButtonsController<MenuButton>
{
    protected override void PerformOnButtonSelected(MenuButton targetButton)
    {
        targetButton.ExitScreenAsSelected();

        foreach (var button in CollectionsUtility.Except(Buttons, targetButton))
        {
            button.ExitScreen();
        }
    }

    protected override void OnRestart()
    {
        EnterScreen();
    }

    public void EnterScreen()
    {
        foreach (var button in Buttons)
        {
            button.EnterScreen();
        }
        
        ClearSelectedButton();
    }
}
