/*
 * Holds registered condition checks and follow-up actions; a check passes only when every
 * condition returns true, and follow-ups run in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class AttackConfiguration
{
    List<Func<bool>> performConditionChecks = new();
    List<Action> postPerformActions = new();

    public bool CheckConditionsMet()
    {
        // All stops at the first false result, so later conditions are not called; with nothing
        // registered the result is true.
        return performConditionChecks.All(checkCondition => checkCondition());
    }

    public void ExecutePostPerformActions()
    {
        postPerformActions.ForEach(postPerformAction => postPerformAction());
    }

    public void AddPerformCondition(Func<bool> checkCondition)
    {
        performConditionChecks.Add(checkCondition);
    }

    public void AddPostPerformAction(Action postPerformAction)
    {
        postPerformActions.Add(postPerformAction);
    }
}
