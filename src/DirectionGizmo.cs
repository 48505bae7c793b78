/*
 * Draws a green sphere and a one-unit forward ray at the object in the scene view, either always
 * or only while the object is selected, depending on showWhenNotSelected.
 */
using DG.Tweening;
using MibeNo.Utility;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class DirectionGizmo : MonoBehaviour
{
    [SerializeField]
    private bool showWhenNotSelected = true;

    private void OnDrawGizmosSelected()
    {
        // Drawing here only when the flag is off keeps the two callbacks from drawing twice.
        if (!showWhenNotSelected)
        {
            Draw();
        }
    }

    private void OnDrawGizmos()
    {
        if (showWhenNotSelected)
        {
            Draw();
        }
    }

    private void Draw()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(transform.position, 0.05f);
        Gizmos.DrawRay(new(transform.position, transform.forward));
    }
}
