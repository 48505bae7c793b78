/*
 * Keeps the latest AttackResponse that the current TimeWindowManager publishes just before it
 * evaluates attacks, and hands it out through IAttackResponder. It subscribes in Start and follows
 * manager swaps announced by the rhythm context. On a swap it moves its handler from the old
 * manager to the new one.
 */
using UnityEngine;

namespace MibeNo.MovementSystems
{
    public class PlayerAttackResponder : MonoBehaviour, IAttackResponder
    {
        [SerializeField] private ValueProvider<RythmContext> rythmContextProvider;
        private AttackResponse attackResponse;
    
        /// <summary>
        /// Looked up again on every access, so after a swap it returns the new manager rather than
        /// a cached one.
        /// </summary>
        private TimeWindowManager TimeWindowManager => rythmContextProvider.Result.GetValue().TimeWindowManager;
    
        private void Start()
        {
            TimeWindowManager.OnBeforeAttacksEvaluated += OnBeforeAttacksEvaluated;
            rythmContextProvider.Result.GetValue().OnChanged += UpdateRythmContext;
        }

        private void OnDestroy()
        {
            // Unity's null check also catches a manager that has already been destroyed during
            // scene teardown.
            if (TimeWindowManager != null)
            {
                TimeWindowManager.OnBeforeAttacksEvaluated -= OnBeforeAttacksEvaluated;
            }
        
            if (rythmContextProvider != null)
            {
                rythmContextProvider.Result.GetValue().OnChanged -= UpdateRythmContext;
            }
        }

        /// <summary>
        /// The rhythm context passes the previous manager. The handler is detached from it first,
        /// so it is never attached to two managers and never fires twice for one evaluation.
        /// </summary>
        private void UpdateRythmContext(TimeWindowManager oldTimeWindowManager)
        {
            if (oldTimeWindowManager != null)
            {
                oldTimeWindowManager.OnBeforeAttacksEvaluated -= OnBeforeAttacksEvaluated;
            }
        
            if (rythmContextProvider.Result.GetValue().TimeWindowManager != null)
            {
                rythmContextProvider.Result.GetValue().TimeWindowManager.OnBeforeAttacksEvaluated += OnBeforeAttacksEvaluated;
            }
        }

        private void OnBeforeAttacksEvaluated(AttackResponse response)
        {
            SetAttackResponse(response);
        }
    
        /// <summary>
        /// Public, so other code can also overwrite the stored response; the last writer wins.
        /// </summary>
        public void SetAttackResponse(AttackResponse attackResponse)
        {
            this.attackResponse = attackResponse;
        }

        /// <summary>
        /// Returns the last stored response, or the default value before any evaluation has
        /// arrived.
        /// </summary>
        public AttackResponse GetAttackResponse()
        {
            return attackResponse;
        }
    }
}
