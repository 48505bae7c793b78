/*
 * Switches the player between rooms of a level. Each switch shows the new room, activates its
 * camera with a hard cut, moves the shadow volume centre, and hides the previous room once the
 * level transition has shown. Activate must run first, because it caches the player and hides
 * every room. The move methods then place the player at the destination exit and face them away
 * from the exit's forward direction.
 */
using Cinemachine;
using System.Collections.Generic;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using MibeNo.MovementSystems;

public class RoomsController : MonoBehaviour
{
    [SerializeField] private LevelTransitions levelTransitions;

    private CasualLevelRoom currentRoom;
    private Player player;

    public CasualLevelRoom CurrentRoom => currentRoom;

    private IReadOnlyList<CasualLevelRoom> rooms;

    public void SetLevelTransitions(LevelTransitions levelTransitions)
    {
        this.levelTransitions = levelTransitions;
    }

    public void Activate(IReadOnlyList<CasualLevelRoom> rooms)
    {
        player = Singleton<GameplayManager>.GetInstance().Player;

        this.rooms = rooms;

        foreach (CasualLevelRoom room in rooms)
        {
            room.Hide();
        }
    }

    public void SetActiveRoom(CasualLevelRoom roomToActivate, bool instantTransition = false)
    {
        // A global blend override forces a cut. OnCut removes it at the first camera cut, so only
        // the room switch skips blending.
        static CinemachineBlendDefinition CinemachineBlendOverrideToCut(ICinemachineCamera fromVcam,
        ICinemachineCamera toVcam,
        CinemachineBlendDefinition defaultBlend,
        MonoBehaviour owner)
        {
            return new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.Cut, 0f);
        }

        void OnCut(CinemachineBrain brain)
        {
            CinemachineCore.CameraCutEvent.RemoveListener(OnCut);
            CinemachineCore.GetBlendOverride = null;
        }

        CasualLevelRoom previousRoom = currentRoom;

        CinemachineCore.GetBlendOverride = CinemachineBlendOverrideToCut;
        CinemachineCore.CameraCutEvent.AddListener(OnCut);
        // In an instant switch, the old camera is turned off before the new one starts.
        if (instantTransition && previousRoom != null)
            previousRoom.DeactivateCamera();

        roomToActivate.Show();
        roomToActivate.ActivateCamera(player);

        ShadowUtils.customShadowVolumeCenter = roomToActivate.gameObject.transform;

        levelTransitions.Show(roomToActivate.LevelTransitionsLevel, () =>
        {
            // The previous room is hidden only after the transition has shown the new room, so the
            // old one stays visible during the switch.
            previousRoom?.Hide();
        }, 0.1f);


        currentRoom = roomToActivate;
    }

    public void MovePlayer(RoomExit sourceExit, RoomExit destinationExit)
    {
        // The room switches first and the player is placed afterwards. MovePlayerInstant places
        // the player before the instant switch.
        SetActiveRoom(destinationExit.Room);

        // Stops any dash, so the dash does not carry the player on after being moved.
        player.Dash.Interrupt();

        player.CharacterMovement.PutAtPosition(destinationExit.transform.position);
        player.CharacterMovement.FaceDirection(-destinationExit.transform.forward.TopDown3DTo2D());
    }

    public void MovePlayerInstant(RoomExit destinationExit)
    {
        player.Dash.Interrupt();

        player.CharacterMovement.PutAtPosition(destinationExit.transform.position);
        player.CharacterMovement.FaceDirection(-destinationExit.transform.forward.TopDown3DTo2D());

        SetActiveRoom(destinationExit.Room, true);
    }

    public void Clear()
    {
        if (currentRoom != null)
        {
            // currentRoom is not cleared here, so CurrentRoom still returns the room after Clear.
            levelTransitions.RemoveLevel(currentRoom.LevelTransitionsLevel);
            currentRoom.DeactivateCamera();
        }
    }
}
