/*
 * Builds a level's room, spawn-point and exit data from its own child hierarchy in Configure and
 * stores it in serialized fields. At runtime it activates the rooms, places the player at the
 * spawn point and raises an exit request. Configure has to run before StartLevel and LoadPlayer,
 * because both read rooms, mainRoom and playerSpawnPoint, which Configure fills. StartLevel and
 * RequestExit each act only on their first call because of the started and exitAlreadyRequested
 * flags. Destroy clears the rooms controller before removing the GameObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Utility;
using UnityEngine;
using LevelFlow;
using MibeNo.MovementSystems;

public class CasualLevelInstance : MonoBehaviour, IExitableLevel
{
    [field: SerializeField, HideInInspector] public EnvironmentInteractionsContext EnvironmentInteractionsContext { get; private set; } = new EnvironmentInteractionsContext();
    [field: SerializeField, HideInInspector] public LevelFlowTimeline Timeline { get; set; } = new();
    
    public IReadOnlyList<CasualLevelRoom> Rooms => rooms;
    public CasualLevelRoom MainRoom => mainRoom;
    public RoomsController RoomsController => roomsController;
    public PlayerSpawnPoint PlayerSpawnPoint => playerSpawnPoint;
    public LevelCustomEvent OnLevelStart => onLevelStart;
    public event Action<Vector3> OnExitRequested;
    
    [SerializeField] private RoomsController roomsController;
    [SerializeField, HideInInspector] private LevelCustomEvent onLevelStart;
    
    // built data
    [SerializeField, HideInInspector] private CasualLevelRoom[] rooms;
    [SerializeField, HideInInspector] private PlayerSpawnPoint playerSpawnPoint;
    [SerializeField, HideInInspector] private CasualLevelRoom mainRoom;
    [SerializeField, HideInInspector] private LevelExit[] levelExits;

    private bool started;
    
    private bool exitAlreadyRequested;
    
    public void Configure(LevelTransitions levelTransitions, LevelCustomEvent onLevelStartEvent)
    {
        // Serializing and then deserializing with JsonUtility produces a new LevelCustomEvent
        // holding the serializable fields, so later changes to the argument object don't reach the
        // stored event.
        onLevelStart = JsonUtility.FromJson<LevelCustomEvent>(JsonUtility.ToJson(onLevelStartEvent));
        
        rooms = GetComponentsInChildren<CasualLevelRoom>();
        playerSpawnPoint = GetComponentInChildren<PlayerSpawnPoint>();
        
        // The main room is the room whose transform is closest to the spawn point: with rooms at
        // distances 3 and 10 the first is chosen. First throws if the level has no CasualLevelRoom
        // children, and this line needs a PlayerSpawnPoint child.
        mainRoom = rooms.OrderBy(room => Vector3.Distance(room.transform.position, playerSpawnPoint.transform.position)).First();

        levelExits = GetComponentsInChildren<LevelExit>();
        
        roomsController.SetLevelTransitions(levelTransitions);
        
        // Each room gets the shared controller before its own Configure runs.
        foreach (var room in rooms)
        {
            room.SetRoomsController(roomsController);
            room.Configure();
        }
    }
    
    public void StartLevel(LightController lightController)
    {
        // Repeated calls return here, so the rooms are activated only once.
        if (started)
            return;
        
        started = true;

        // set up rooms culling
        foreach (var room in rooms)
            room.Activate(lightController, GameManager.Instance.BackgroundController);
        
        // The controller is handed the room array only after every room has been activated.
        roomsController.Activate(rooms);
        
        // manual level flow (doesn't use level flow timeline)
        mainRoom.Show();
    }

    public void RequestExit(Vector3 levelExitDirection)
    {
        // Only the first request raises OnExitRequested; later calls, even with a different
        // direction, are ignored.
        if (exitAlreadyRequested)
            return;

        exitAlreadyRequested = true;

        OnExitRequested?.Invoke(levelExitDirection);
    }

    public void LoadPlayer(Player player)
    {
        player.CharacterMovement.PutAtPosition(playerSpawnPoint.transform.position);
        player.CharacterMovement.FaceDirection(playerSpawnPoint.transform.forward.TopDown3DTo2D(), false);
        
        // The player always starts in the main room chosen in Configure.
        roomsController.SetActiveRoom(mainRoom, false);
    }

    public void Destroy()
    {
        // The controller is cleared before the GameObject that owns the rooms is destroyed.
        roomsController.Clear();
        Destroy(gameObject);
    }
}
