/*
 * Recreates registered objects from CopyMaker copy sources. Each maker maps to its current live
 * object. RespawnAll destroys that object, spawns a fresh copy and stores it. Clear destroys the
 * copies and disposes the makers. OnDestroy disposes the makers but leaves the objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class Respawner : MonoBehaviour
{

    [SerializeField]
    private CopyMakersDict copyMakers = new();

    private void OnDestroy()
    {
        foreach (var (copyMaker, copy) in copyMakers)
            copyMaker.Dispose();
    }

    /// <summary>
    /// The registered object itself counts as the first copy, so the first RespawnAll destroys it.
    /// </summary>
    public void Register(GameObject gameObject)
    {
        var cm = new CopyMaker<Transform>();
        cm.SetCopySource(gameObject.transform);

        copyMakers.Add(cm, gameObject);
    }

    public void RespawnAll()
    {
        // Loops over a snapshot because it writes new copies back into copyMakers.
        foreach (var (copyMaker, copy) in new Dictionary<CopyMaker<Transform>, GameObject>(copyMakers))
        {
            if (copy != null)
            {
                // Destroy takes effect at frame end, so the copy is deactivated first to hide it
                // immediately.
                copy.SetActive(false);
                Destroy(copy);
            }

            var newCopy = copyMaker.SpawnCopy();
            copyMakers[copyMaker] = newCopy.gameObject;
        }
    }

    public void Clear()
    {
        foreach (var (copyMaker, copy) in copyMakers)
        {
            if (copy != null)
            {
                copy.SetActive(false);
                Destroy(copy);
            }

            copyMaker.Dispose();
        }

        copyMakers.Clear();
    }

    [System.Serializable]
    private class CopyMakersDict : SerializableDictionaryLib.SerializableDictionary<CopyMaker<Transform>, GameObject> { }
}
