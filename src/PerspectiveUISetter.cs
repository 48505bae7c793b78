/*
 * Builds model, view and projection matrices from the inspector values and writes them to the
 * material in OnValidate, so it updates only when a value changes in the editor.
 */
using UnityEngine;

public class PerspectiveUISetter : MonoBehaviour
{
    [SerializeField]
    private Material material;
    [Space]
    [SerializeField]
    private float fov = 90;
    [SerializeField]
    private Vector3 graphicPos;
    [SerializeField]
    private Vector3 graphicRotation;
    [SerializeField]
    private float zNear = 1;
    [SerializeField]
    private float zFar = 100;
    [SerializeField]
    private float viewDistance;

    private void OnValidate()
    {
        UpdateMaterialProperties();
    }

    private void UpdateMaterialProperties()
    {
        if(material == null)
        {
            return;
        }

        var m = Matrix4x4.TRS(graphicPos, Quaternion.Euler(graphicRotation), Vector3.one);
        // The view matrix is the inverse of a camera placed viewDistance along +Z and facing +Z;
        // the projection uses an aspect ratio of 1.
        var v = Matrix4x4.TRS(Vector3.forward * viewDistance, Quaternion.LookRotation(Vector3.forward), Vector3.one).inverse;
        var p = Matrix4x4.Perspective(fov, 1, zNear, zFar);

        material.SetMatrix("_Model", m);

        // Each matrix is also sent row by row, as _ModelV1 to _ModelV4 and likewise _ViewV and
        // _ProjV, alongside the whole _Model matrix.
        for (int i = 0; i < 4; i++) 
        {
            material.SetVector($"_ModelV{i + 1}", m.GetRow(i));
            material.SetVector($"_ViewV{i + 1}", v.GetRow(i));
            material.SetVector($"_ProjV{i + 1}", p.GetRow(i));
        }
    }
}
