/*
 * Places this object as a camera focus point that exaggerates the player's offset from the arena
 * center. It updates every frame and again right away when the target changes; for example, with
 * offsetPower 3 and the player 2 units east of the center, the point sits 6 units east.
 */
using UnityEngine;

public class ArenaCameraFocusPoint : MonoBehaviour
{
    [SerializeField]
    private float offsetPower = 3f;
    [SerializeField]
    private Transform arenaCenter;
    [SerializeField]
    private Transform player;

    private void Update()
    {
        UpdatePosition();
    }

    public void UpdatePosition()
    {
        if (player == null || !enabled)
        {
            return;
        }
        Vector3 distance = player.position - arenaCenter.position;
        transform.position = arenaCenter.position + distance * offsetPower;
    }

    public void SetTarget(Transform target)
    {
        player = target;
        UpdatePosition();
    }
}
