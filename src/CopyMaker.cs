using System;
using UnityEngine;

/// <summary>
/// Takes a snapshot of an object and spawns fresh copies of it as it was then, in its place in
/// the hierarchy. The snapshot is kept under an inactive holder, so it never wakes or shows.
/// </summary>
public class CopyMaker<T> : IDisposable where T : Component
{
    private GameObject holder;
    private GameObject template;

    private string sourceName;
    private Transform parent;
    private Vector3 localPosition;
    private Quaternion localRotation;
    private Vector3 localScale;

    /// <summary>
    /// Takes the snapshot now; a snapshot taken earlier is dropped.
    /// </summary>
    public void SetCopySource(T source)
    {
        Dispose();

        Transform sourceTransform = source.transform;
        sourceName = source.gameObject.name;
        parent = sourceTransform.parent;
        localPosition = sourceTransform.localPosition;
        localRotation = sourceTransform.localRotation;
        localScale = sourceTransform.localScale;

        holder = new GameObject($"{sourceName} (copy source)");
        holder.SetActive(false);
        template = UnityEngine.Object.Instantiate(source.gameObject, holder.transform);
    }

    /// <summary>
    /// A new copy under the source's parent, at the source's local position, rotation and scale.
    /// </summary>
    public T SpawnCopy()
    {
        if (template == null)
        {
            throw new InvalidOperationException("CopyMaker has no copy source.");
        }

        GameObject copy = UnityEngine.Object.Instantiate(template, parent);
        copy.name = sourceName;
        copy.transform.localPosition = localPosition;
        copy.transform.localRotation = localRotation;
        copy.transform.localScale = localScale;

        return copy.GetComponent<T>();
    }

    /// <summary>
    /// Destroys the snapshot; copies already spawned stay.
    /// </summary>
    public void Dispose()
    {
        if (holder != null)
        {
            UnityEngine.Object.Destroy(holder);
        }

        holder = null;
        template = null;
    }
}
