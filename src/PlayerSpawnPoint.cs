/*
 * Draws a cyan closed arrow outline in the scene view at the spawn point, pointing along its
 * forward axis.
 */
using UnityEngine;

public class PlayerSpawnPoint : MonoBehaviour
{
    private void OnDrawGizmos()
    {
        Vector3[] points = new[]
        {
            new Vector3(0, 0, 0.5f),
            new Vector3(0.5f, 0, -0.5f),
            new Vector3(0, 0, 0),
            new Vector3(-0.5f, 0, -0.5f),
        };

        Gizmos.color = Color.cyan;
        // LookAt turns local +Z toward transform.forward, so the point at (0,0,0.5) is the arrow's
        // tip.
        Gizmos.matrix = Matrix4x4.LookAt(transform.position, transform.position + transform.forward, Vector3.up);
        Gizmos.DrawLineStrip(points, true);
    }
}
