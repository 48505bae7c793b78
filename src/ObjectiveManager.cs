/*
 * Keeps at most one active Objective. Setting a new one cancels a current one that is not
 * finished. An objective's completion clears it only while it is still current.
 */
using UnityEngine;

public class ObjectiveManager : MonoBehaviour
{
    private Objective currentObjective;

    public void SetObjective(Objective newObjective)
    {
        if(currentObjective != null && !currentObjective.Completed)
        {
            currentObjective.Cancel();
        }

        // An objective that is already completed is neither started nor stored, and
        // currentObjective stays as it was.
        if (!newObjective.Completed)
        {
            currentObjective = newObjective;

            currentObjective.OnComplete += () =>
            {
                ClearObjective(newObjective);
            };

            currentObjective.Start();
        }
    }

    public void CancelCurrentObjective() 
    {
        ClearObjective(currentObjective);
    }

    private void ClearObjective(Objective objective)
    {
        if (objective == null)
        {
            return;
        }

        if (currentObjective == objective)
        {
            currentObjective.Cancel();
            currentObjective = null;
        }
    }
}
