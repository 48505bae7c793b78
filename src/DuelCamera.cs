/*
 * Controls a Cinemachine virtual camera for duels. The camera stays inactive at priority -1 until
 * Activate raises it to 1000, and each frame its follow target sits midway between the player and
 * the first registered enemy, lifted 0.75 units.
 */
using Cinemachine;
using UnityEngine;

public class DuelCamera : MonoBehaviour
{
    [SerializeField]
    private CinemachineVirtualCamera vCam;
    [SerializeField]
    private Transform vCamFollowTarget;
    [SerializeField]
    private CombatManager combatManager;

    private void Awake()
    {
        vCam.Priority = -1;
        vCam.gameObject.SetActive(false);
    }

    private void Update()
    {
        // With no player or no enemy the target keeps its last position.
        if (combatManager.Player == null || combatManager.RegisteredEnemies.Count == 0)
        {
            return;
        }
        vCamFollowTarget.transform.position = (combatManager.Player.transform.position + combatManager.RegisteredEnemies[0].transform.position) / 2 + Vector3.up * 0.75f;
    }

    public void Activate()
    {
        vCam.gameObject.SetActive(true);
        vCam.Priority = 1000;
    }

    public void Deactivate()
    {
        vCam.gameObject.SetActive(false);
        vCam.Priority = -1;
    }
}
