/*
 * Ties an attack to a flow resource and a fixed cost: Init registers the affordability check as an
 * attack condition, and SpendFlow removes the cost from the flow.
 */
using System;
using UnityEngine;

[Serializable]
public class FlowModule
{
    [SerializeField]
    protected Flow flow;
    [SerializeField]
    protected int flowCost;

    public Flow Flow { get { return flow; } }
    public int FlowCost{ get { return flowCost; } }

    public void SetFlowCost(int newFlowCost)
    {
        flowCost = newFlowCost;
    }

    public void Init(AttackConfiguration attackConfiguration)
    {
        attackConfiguration.AddPerformCondition(CanAfford);
    }

    public bool CanAfford()
    {
        // Approximately also accepts a flow value that falls a float rounding error below the
        // cost.
        return flow.CurrentValue >= flowCost || Mathf.Approximately(flow.CurrentValue, flowCost);
    }

    public void SpendFlow()
    {
        flow.Remove(flowCost);
    }
}
