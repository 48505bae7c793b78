/*
 * Copies the flow tuning from the GameConfig asset into the player's Flow component and sets the
 * flow cost on four attack actions. This happens at Start and again whenever Load is called.
 */
using UnityEngine;

public class FlowConfigLoader : MonoBehaviour
{
	[SerializeField]
	private GameConfig gameConfig;

	[SerializeField]
	private Flow playerFlow;

	[SerializeField]
	private ThrowAction throwAction;

	[SerializeField]
	private KickPowerAttackAction kickAction;

	[SerializeField]
	private ShootPowerAttackAction shootAction;

	[SerializeField]
	private PowerAttackAction flayAttackAction;

	private void Start()
	{
		Load();
	}

	public void Load()
	{
		playerFlow.SetMaxValue(gameConfig.MaxFlow);
		playerFlow.SetDecreaseRate(gameConfig.FlowDecreaseRate);
		playerFlow.SetConsecutiveActionsRewards(gameConfig.ConsecutiveMovesFlowReward);
		playerFlow.SetExecutionFlowReward(gameConfig.ExecuteFlowReward);
		playerFlow.SetAllowedInactiveBeats(gameConfig.AllowedInactiveBeats);
		// Each action reads its own config entry. With the defaults, throw costs 10, kick 20, gun
		// shot 30 and flay attack 40.
		throwAction.FlowModule.SetFlowCost(gameConfig.ThrowCost);
		kickAction.FlowModule.SetFlowCost(gameConfig.KickFlowCost);
		shootAction.FlowModule.SetFlowCost(gameConfig.GunShotFlowCost);
		flayAttackAction.FlowModule.SetFlowCost(gameConfig.FlayAttackCost);
	}
}
