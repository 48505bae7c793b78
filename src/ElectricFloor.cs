/// <summary>
/// Concrete electric floor that forwards each of the three visual states (triggered, disabled and
/// countdown) to its ElectricFloorWires component.
/// </summary>
public class ElectricFloor : ElectricFloorBase
{
    [UnityEngine.SerializeField]
    private ElectricFloorWires electricFloorWires;

    public override void ShowTriggered()
    {
        electricFloorWires.ShowTriggered();
    }

    public override void ShowDisabled()
    {
        electricFloorWires.ShowDisabled();
    }

    public override void ShowCountdown(int countdown)
    {
        electricFloorWires.ShowCountdown(countdown);
    }
}
