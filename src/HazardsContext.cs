/*
 * Owns a level's electric floor and vehicle lane hazards and links them to the combat manager
 * while the level is active. Configure must run first, since it creates the floor manager and
 * collects the lane hazards that SetNavMeshSurface, Activate and Deactivate use.
 */
using UnityEngine;
using Unity.AI.Navigation;

[System.Serializable]
public class HazardsContext
{
  public void Configure(GameObject target, LevelsManager levelsManager)
  {
    this.target = target;
    // The floor manager prefab is instantiated as a child of the target, so it is destroyed along
    // with the level object.
    electricFloorManager = Object.Instantiate(levelsManager.ElectricFloorManagerPrefab, target.transform);
    electricFloorManager.Configure(target.gameObject);
    // Passing true also collects hazards on inactive objects.
    vehicleLaneHazards = target.GetComponentsInChildren<VehicleLaneHazard>(true);
    foreach (var vehicleLaneHazard in vehicleLaneHazards) {
      vehicleLaneHazard.Prepare(GameManager.Instance.RhythmContext);
    }
  }

  public void SetNavMeshSurface(NavMeshSurface navMeshSurface)
  {
    foreach (var vehicleLaneHazard in vehicleLaneHazards) {
      vehicleLaneHazard.SetNavMeshSurface(navMeshSurface);
    }
    electricFloorManager.SetNavMeshSurface(navMeshSurface);
  }

  public void Activate(CombatManager combatManager, int electricFloorStartBeat)
  {
    this.combatManager = combatManager;
    active = true;
    electricFloorManager.Init(target, GameManager.Instance.RhythmContext, electricFloorStartBeat);
    if (electricFloorManager != null) {
      combatManager.ElectricFloorManagers.Add(electricFloorManager);
    }
    foreach (var vehicleLaneHazard in vehicleLaneHazards) {
      vehicleLaneHazard.ActivateAutomatic();
    }
    combatManager.RegisterVehicleLaneHazards(vehicleLaneHazards);
  }

  public void Deactivate()
  {
    // The active flag makes repeated or never-activated calls do nothing, which matters because
    // the stored combat manager is cleared at the end and would otherwise be used as null.
    if (!active) return;
    
    active = false;
    electricFloorManager.Deactivate();
    combatManager.ElectricFloorManagers.Remove(electricFloorManager);
    foreach (var vehicleLaneHazard in vehicleLaneHazards) {
      vehicleLaneHazard.Deactivate();
    }
    
    combatManager.UnregisterVehicleLaneHazards(vehicleLaneHazards);

    combatManager = null;
  }
  
  [SerializeField] private ElectricFloorManager electricFloorManager;
  [SerializeField] private VehicleLaneHazard[] vehicleLaneHazards;
  [SerializeField] private GameObject target;
  
  private CombatManager combatManager;
  bool active;
}
