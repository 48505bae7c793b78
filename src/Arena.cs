/*
 * Gathers the scene references for one combat arena and exposes them to outside code: the enemy
 * group spawner, a Cinemachine virtual camera, the player spawn point, and a camera focus point
 * found among the children. SetDependecies wires runtime services into the spawner and points the
 * focus at the player. After that, the other methods switch the arena camera on or off by priority
 * and move the player onto a spawn point. Several methods read combatManager.Player, so they need
 * a combat manager set, either in the inspector or through SetDependecies.
 */
using Cinemachine;
using MibeNo.Audio;
using UnityEngine;
using Utility.Events;
using MibeNo.MovementSystems;

/// <summary>
/// Unity adds a Rigidbody automatically when this component is added to an object that has none.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class Arena : MonoBehaviour
{
    [SerializeField]
    private EnemiesGroupsSpawner spawner;
    [SerializeField]
    private CinemachineVirtualCamera virtualCamera;
    [SerializeField]
    private Transform playerSpawnPoint;
    [SerializeField]
    private CombatManager combatManager;
    [SerializeField]
    private VoidEvent spawnEnemiesEvent;

    private ArenaCameraFocusPoint cameraFollow;
    public CombatManager CombatManager => combatManager;
    public CinemachineVirtualCamera VCam => virtualCamera;

    public EnemiesGroupsSpawner EnemySpawner => spawner;

    public Vector3 PlayerSpawnPosition => playerSpawnPoint.transform.position;
    public Transform PlayerSpawnPoint => playerSpawnPoint;

    /// <summary>
    /// Looked up on first use and then cached. Passing true also finds a focus point on an inactive
    /// child.
    /// </summary>
    private ArenaCameraFocusPoint CameraFollow
    {
        get
        {
            if (cameraFollow == null)
            {
                cameraFollow = GetComponentInChildren<ArenaCameraFocusPoint>(true);
            }
            return cameraFollow;
        }
    }

    private void Awake()
    {
        // Priority 0 keeps this camera below one activated with priority 50, since Cinemachine
        // makes the highest-priority live virtual camera the active one.
        virtualCamera.Priority = 0;
    }

    public void SetDependecies(CombatManager combatManager, EnemySpawner enemySpawner, VoidEvent spawnEnemiesEvent, ParticleSystem spawnProgressParticlesPrefab, ParticleSystem spawnFinishedParticlesPrefab, SoundEffect enemyGroupSpawnSound)
    {
        this.combatManager = combatManager;
        this.spawnEnemiesEvent = spawnEnemiesEvent;
        // The spawner gets all of its dependencies, the combat manager and its effects before
        // Prepare runs.
        spawner.SetDependencies(enemySpawner, spawnEnemiesEvent);
        spawner.SetCombatManager(combatManager);
        spawner.SetFX(spawnProgressParticlesPrefab, spawnFinishedParticlesPrefab, enemyGroupSpawnSound);
        spawner.Prepare();
        // A null combat manager skips targeting the camera, but Cancel and PutPlayerAtSpawnpoint
        // still read combatManager and need it set.
        if (combatManager != null)
        {
            CameraFollow.SetTarget(combatManager.Player.transform);
        }
    }

    public void Cancel()
    {
        combatManager.FightManager.Cancel();
    }

    public void ActivateCamera()
    {
        virtualCamera.Priority = 50;
    }

    public void DeactivateCamera()
    {
        // -1 puts this camera below any other arena camera left at the default priority of 0.
        virtualCamera.Priority = -1;
    }

    public void PutPlayerAtDefaultSpawnPoint()
    {
        PutPlayerAtSpawnpoint(playerSpawnPoint);
    }

    public void PutPlayerAtSpawnpoint(Transform spawnpoint)
    {
        var player = combatManager.Player;
        var characterMovement = player.GetComponentInChildren<CharacterMovement>();
        // The character is stopped, placed at the spawn point, and the camera focus is refreshed.
        // Then the player turns to face along the spawn point's forward axis.
        characterMovement.ForceStop();
        characterMovement.PutAtPosition(spawnpoint.position);
        CameraFollow.UpdatePosition();
        player.GetComponent<Player>().CharacterDirection.FaceDirection(spawnpoint.forward);
    }

    public void DisableCameraFollow()
    {
        CameraFollow.enabled = false;
    }

    public void EnableCameraFollow()
    {
        CameraFollow.enabled = true;
    }

    public void UpdateCamera()
    {
        CameraFollow.UpdatePosition();
    }
}
