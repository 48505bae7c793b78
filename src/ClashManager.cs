/*
 * Starts a sword clash or a grab clash between two clashable entities. Each call creates a clash
 * event from the matching prefab, placed midway between the two entities and parented under the
 * GameplayManager. The event is started with the rhythm context. Its result is turned into the
 * caller's callbacks, and the event is returned to the caller.
 */
using UnityEngine;

public class ClashManager : MonoBehaviour
{
    [SerializeField]
    private ClashEvent swordClashEventPrefab;
    [SerializeField]
    private ClashEvent grabClashEventPrefab;

    [SerializeField]
    private RythmContext rhythmContext;

    public ClashEvent StartSwordClash(IClashable entity1, IClashable entity2, System.Action onEarlyRelease, System.Action onInterrupted, ClashEvent.Config clashConfig)
    {
        return StartClash(swordClashEventPrefab, entity1, entity2, onEarlyRelease, onInterrupted, clashConfig);
    }

    public ClashEvent StartGrabClash(IClashable entity1, IClashable entity2, System.Action onEarlyRelease, System.Action onInterrupted, ClashEvent.Config clashConfig)
    {
        return StartClash(grabClashEventPrefab, entity1, entity2, onEarlyRelease, onInterrupted, clashConfig);
    }

    private ClashEvent StartClash(ClashEvent clashEventPrefab, IClashable entity1, IClashable entity2, System.Action onEarlyRelease, System.Action onInterrupted, ClashEvent.Config clashConfig)
    {
        // Example: entities at (0,0,0) and (4,0,2) put the event at (2,0,1).
        var middlePoint = (entity1.GameObject.transform.position + entity2.GameObject.transform.position) / 2;
        var clashEvent = Instantiate(clashEventPrefab, middlePoint, Quaternion.identity, Singleton<GameplayManager>.GetInstance().transform);
        clashEvent.Initiate(entity1, entity2, result =>
        {
            // An interrupted clash calls only onInterrupted, even if the release also missed the
            // beat.
            if (result.Interrupted)
            {
                onInterrupted?.Invoke();
                return;
            }

            // A release on the beat calls neither callback.
            if (!result.ReleasedOnBeat)
            {
                onEarlyRelease?.Invoke();
            }
        }, rhythmContext, clashConfig);
        return clashEvent;
    }

    /// <summary>
    /// Replaces the rhythm context set in the inspector. Clashes started afterwards use the new
    /// one.
    /// </summary>
    public void SetRhythmContext(RythmContext rhythmContext)
    {
        this.rhythmContext = rhythmContext;
    }
}
