/*
 * Base for one electric floor tile. It holds the timing values set in the inspector (group,
 * offset, duration and cooldown) that the floor manager reads, delegates triggering and nav mesh
 * modifier toggling to its ElectricFloorBeheaviour, and leaves the three visual states to
 * subclasses.
 */
using UnityEngine;

public abstract class ElectricFloorBase : MonoBehaviour
{
    /// <summary>
    /// The field: SerializeField attribute exposes each auto-property's backing field to the
    /// inspector while keeping the setter private.
    /// </summary>
    [field: SerializeField]
    public int Group { get; private set; }
    [field: SerializeField]
    public int Offset { get; private set; }
    [field: SerializeField]
    public int Duration { get; private set; }
    [field: SerializeField]
    public int Cooldown { get; private set; }
    [SerializeField]
    private ElectricFloorBeheaviour electricFloorBeheaviour;

    public bool NavMeshModifierEnabled => electricFloorBeheaviour.NavMeshModifierEnabled;

    public abstract void ShowTriggered();
    public abstract void ShowDisabled();
    public abstract void ShowCountdown(int countdown);

    public ElectricFloorBeheaviour.TriggerResult Trigger()
    {
        return electricFloorBeheaviour.Trigger();
    }

    public void EnableNavMeshModifier()
    {
        electricFloorBeheaviour.EnableNavMeshModifier();
    }

    public void DisableNavMeshModifier()
    {
        electricFloorBeheaviour.DisableNavMeshModifier();
    }
}
