/*
 * Picks one enemy group brain at a time and passes frame updates and rhythm events to it. Start
 * builds a NormalGroupBrain over the combat manager's registered enemies and player, adds it after
 * the brains from the serialized controllers, and sorts them all by descending Priority. Update,
 * OnBeat and OnWindowCloseUpdate each use the first brain in that order whose CanBeUsed is true.
 * Start must run first, because Brains stays null until then.
 */
using System.Linq;
using UnityEngine;
using MibeNo.MovementSystems;

namespace EnemyAISystems
{
	public class EnemiesDirector : MonoBehaviour
	{
		[SerializeField] private CombatManager combatManager = default;
		[SerializeField] private GameConfig gameConfig = default;
		[SerializeField] private LayerMask groundLayer = default;
		[SerializeField] private LayerMask enemiesLayer = default;
		[SerializeField] private IGroupBrainCtr[] groupBrainsCtrs = default;
		[SerializeField] private MibeNo.MovementSystems.CharacterMovementNew obstructionDetectionMovement = default;
		
		private NormalGroupBrain normalGroupBrain;
		
		public NormalGroupBrain NormalGroupBrain => normalGroupBrain;
		private System.Collections.Generic.IReadOnlyList<EnemyController> Enemies => combatManager.RegisteredEnemies;
		private System.Collections.Generic.IReadOnlyList<IGroupBrain> Brains { get; set; }
		public bool Paused { get; set; }

		private void OnDrawGizmos()
		{
			if (!(normalGroupBrain is null))
				normalGroupBrain.DrawGizmos();
		}

		private void Start()
		{
			normalGroupBrain = new NormalGroupBrain(Enemies,
													combatManager.Player.GetComponent<Player>(),
													obstructionDetectionMovement,
													gameConfig,
													groundLayer,
													enemiesLayer);
			var allBrains =
				groupBrainsCtrs.Select(x => x.Result)
							   .Concat(new[]
							   {
								   normalGroupBrain
							   });
			// OrderByDescending is a stable sort, so when priorities are equal the configured
			// brains keep their order and stay ahead of the normal brain.
			Brains = allBrains.OrderByDescending(x => x.Priority)
							  .ToList();
		}

		public void Update()
		{
			// Unlike the rhythm callbacks, this ignores Paused and logs nothing when no brain can
			// be used.
			var notNull = Brains.FirstOrDefault(x => x.CanBeUsed());
			if (!(notNull is null))
			{
				notNull.UpdateState();
			}
		}

		public void OnBeat(TimedEvent timedEvent)
		{
			if (Paused)
				return;
			var adequateBrain = GetAdequateBrain();
			if (adequateBrain is null)
				return;
			adequateBrain.OnBeat(timedEvent);
		}

		public void OnWindowCloseUpdate(TimedEvent timedEvent, TimeWindowManager.WindowResult windowResult)
		{
			if (Paused)
				return;
			var adequateBrain = GetAdequateBrain();
			if (adequateBrain is null)
				return;
			adequateBrain.OnWindowClosed(timedEvent, windowResult);
		}

		/// <summary>
		/// Returns null when no brain can be used. The warning is logged only while enemies are
		/// still registered, so an empty field stays silent.
		/// </summary>
		private IGroupBrain GetAdequateBrain()
		{
			var notNull = Brains.FirstOrDefault(x => x.CanBeUsed());
			if (notNull is null)
			{
				if (Enemies.Count > 0)
				{
					Debug.LogWarning("No adequate group brain exists although there are enemies alive");
				}
				return null;
			}
			return notNull;
		}
	}
}
