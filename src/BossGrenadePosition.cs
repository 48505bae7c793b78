/*
 * Marks a grenade spot and draws a circle of size 2.5 there.
 */
using UI;
using UnityEngine;
using UnityEngine.Serialization;

public class BossGrenadePosition : MonoBehaviour
{
    public void DrawGizmo(Color color)
    {
        DebugExtension.DrawCircle(transform.position, color, 2.5f);
    }
}
