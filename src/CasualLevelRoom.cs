/*
 * Controls one room of a casual level and its camera. Configure runs first: it parks the room's
 * virtual camera at priority -1 and disabled, gathers child RoomExit components, points each at
 * this room and the rooms controller, and switches off child directional lights. Activate then
 * picks a background by time of day if none was assigned, wraps it with light settings in a
 * LevelTransitions.Level, and fires the default event followed by the matching time-of-day event.
 * The camera methods swap the virtual camera in or out by priority, and Show and Hide toggle the
 * whole room object.
 */
using Cinemachine;
using GameplayBackgrounds;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using MibeNo.MovementSystems;

public class CasualLevelRoom : MonoBehaviour
{
    [Header("Customization")]
    [SerializeField] private BackgroundDefinition? backgroundDefinition;
    [SerializeField] private TimeOfDay timeOfDay;
    [SerializeField] private bool outside;
    [SerializeField, Space] private UnityEvent configureDefaults;
    [SerializeField] private UnityEvent configureWhenDay;
    [SerializeField] private UnityEvent configureWhenDawnDusk;
    [SerializeField] private UnityEvent configureWhenNight;

    [Header("Dependencies")]
    [SerializeField] private CinemachineVirtualCamera vCam;
    [SerializeField] private ArenaCameraFocusPoint cameraFollow;
    [SerializeField] private RoomsController roomsController;

    private LevelTransitions.Level levelTransitionsLevel;
    private ILightSettings? lightSettings;
    /// <summary>
    /// Unity serializes these two arrays without showing them, so the values Configure gathers are
    /// stored with the object.
    /// </summary>
    [SerializeField, HideInInspector] private RoomExit[] roomExits;
    [SerializeField, HideInInspector] private Light[] directionalLights;
    private LightController lightController;


    public System.Collections.Generic.IReadOnlyList<RoomExit> RoomExits => roomExits;
    public LevelTransitions.Level LevelTransitionsLevel => levelTransitionsLevel;
    public CinemachineVirtualCamera VCam => vCam;
    public BackgroundDefinition? BackgroundDefinition => backgroundDefinition;

    private void OnDestroy()
    {
    }

    public void Configure()
    {
        // Priority -1 keeps this camera below any live one until ActivateCamera raises it to 100.
        vCam.Priority = -1;
        vCam.enabled = false;

        roomExits = GetComponentsInChildren<RoomExit>();

        foreach (var exit in roomExits)
        {
            exit.SetRoom(this);
            exit.SetRoomsController(roomsController);
        }

        // Only directional lights are collected; point and spot lights in the room are left as
        // they are.
        directionalLights = GetComponentsInChildren<Light>().Where(x => x.type == LightType.Directional).ToArray();

        foreach (var light in directionalLights)
        {
            light.gameObject.SetActive(false);
        }
    }

    public void Activate(LightController lightController, GameplayBackgrounds.BackgroundController backgroundController)
    {
        this.lightController = lightController;
        // Light settings are built before the Level below, which takes them as an argument.
        lightSettings = CreateLightSettings(lightController);

        // An inspector-set background wins; otherwise one is taken from the controller, e.g. Night
        // gives CasualNightBackground. Writing the field means a later Activate keeps this choice.
        if (backgroundDefinition == null)
        {
            if (timeOfDay == TimeOfDay.Day)
            {
                backgroundDefinition = backgroundController.CasualDayBackground;
            }
            else if (timeOfDay == TimeOfDay.DawnDusk)
            {
                backgroundDefinition = backgroundController.CasualDawnDuskBackground;
            }
            else if (timeOfDay == TimeOfDay.Night)
            {
                backgroundDefinition = backgroundController.CasualNightBackground;
            }
        }

        levelTransitionsLevel = new LevelTransitions.Level(
          gameObject: gameObject,
          backgroundDefinition: backgroundDefinition,
          lightSettings: lightSettings);

        // Defaults run first so the time-of-day event's changes are applied last.
        configureDefaults.Invoke();

        if (timeOfDay == TimeOfDay.Day)
        {
            configureWhenDay.Invoke();
        }
        else if (timeOfDay == TimeOfDay.DawnDusk)
        {
            configureWhenDawnDusk.Invoke();
        }
        else if (timeOfDay == TimeOfDay.Night)
        {
            configureWhenNight.Invoke();
        }
    }

    public void ActivateCamera(Player player)
    {
        // Follow target is set before the camera is enabled and raised to priority 100.
        cameraFollow.enabled = true;
        cameraFollow.SetTarget(player.transform);

        vCam.enabled = true;
        vCam.Priority = 100;
    }

    /// <summary>
    /// The callback reads outside and timeOfDay when it runs, not when it is created. An indoor
    /// room turns every light off. An outdoor room shows only the casual light for its time of day.
    /// </summary>
    public ILightSettings CreateLightSettings(LightController lightController)
    {
        return new CustomizedLightSettings(controller =>
        {
            if (!outside)
            {
                controller.DisableAllLights();
                return;
            }

            if (timeOfDay == TimeOfDay.Day)
            {
                controller.ShowOnlyCasualDayLight();
            }
            else if (timeOfDay == TimeOfDay.DawnDusk)
            {
                controller.ShowOnlyCasualDawnDuskLight();
            }
            else if (timeOfDay == TimeOfDay.Night)
            {
                controller.ShowOnlyCasualNightLight();
            }

            return;
        });
    }

    public void DeactivateCamera()
    {
        // Unlike Configure, this leaves vCam enabled and only drops its priority.
        cameraFollow.enabled = false;
        vCam.Priority = -1;
    }

    public void DisableCamera()
    {
        vCam.gameObject.SetActive(false);
    }

    public void EnableCamera()
    {
        vCam.gameObject.SetActive(true);
    }

    public void ForceCameraPosition()
    {
        // Resets the camera to its own current position and rotation.
        VCam.ForceCameraPosition(VCam.transform.position, VCam.transform.rotation);
    }

    public void SetRoomsController(RoomsController roomsController)
    {
        this.roomsController = roomsController;

        // roomExits must already have been filled by Configure or by serialization; a null array
        // would throw here.
        foreach (var exit in roomExits)
        {
            exit.SetRoomsController(roomsController);
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
