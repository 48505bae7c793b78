/*
 * Gathers the grenade positions among its children once in Awake and exposes them as a read-only
 * list.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class BossGrenadesGroup : MonoBehaviour
{
    private BossGrenadePosition[] grenadesPositions;

    public IReadOnlyList<BossGrenadePosition> GrenadesPositions => grenadesPositions;
    
    private void Awake()
    {
        grenadesPositions = GetComponentsInChildren<BossGrenadePosition>();
    }

    private void OnDrawGizmos()
    {
        // Queried fresh here because the cached array is only filled by Awake, which does not run
        // in edit mode.
        var grenadesPositions = GetComponentsInChildren<BossGrenadePosition>();
        Gizmos.color = Color.magenta;
        foreach (var position in grenadesPositions)
        {
            position.DrawGizmo(Gizmos.color);
        }
    }
}
