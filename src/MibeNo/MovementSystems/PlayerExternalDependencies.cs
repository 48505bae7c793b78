/*
 * Supplies scene-level services (combat manager, rhythm context, time window manager and time
 * context) to the player's components through explicit IValueProvider implementations, so they can
 * be read only through those interfaces. The combat manager and time window manager can be swapped
 * at runtime. Only a time window manager swap notifies subscribers.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace MibeNo.MovementSystems
{
    public class PlayerExternalDependencies : MonoBehaviour,
        IValueProvider<CombatManager>, 
        IValueProvider<RythmContext>,
        IObservableValueProvider<TimeWindowManager>,
        IValueProvider<TimeContext>
        
    {
        [SerializeField] private CombatManager combatManager;
        [SerializeField] private RythmContext rythmContext;
        [SerializeField] private TimeWindowManager timeWindowManager;
        [SerializeField] private TimeContext timeContext;

        CombatManager IValueProvider<CombatManager>.GetValue()
        {
            return combatManager;
        }

        RythmContext IValueProvider<RythmContext>.GetValue()
        {
            return rythmContext;
        }

        TimeWindowManager IValueProvider<TimeWindowManager>.GetValue()
        {
            return timeWindowManager;
        }

        /// <summary>
        /// Subscribers receive the old and the new manager whenever SetTimeWindowManager runs, even
        /// when both are the same object.
        /// </summary>
        IObservableValueProvider<TimeWindowManager>.Change IObservableValueProvider<TimeWindowManager>.OnChanged { get; set; }

        TimeContext IValueProvider<TimeContext>.GetValue()
        {
            return timeContext;
        }

        /// <summary>
        /// No notification is sent, so consumers see the new manager only on their next GetValue
        /// call.
        /// </summary>
        public void SetCombatManager(CombatManager combatManager)
        {
            this.combatManager = combatManager;
        }

        public void SetTimeWindowManager(TimeWindowManager timeWindowManager)
        {
            // The previous manager is captured before it is overwritten, so listeners can detach
            // from it.
            var oldWindowManager = this.timeWindowManager;
            this.timeWindowManager = timeWindowManager;
            ((IObservableValueProvider<TimeWindowManager>)this).OnChanged?.Invoke(oldWindowManager, timeWindowManager);
        }
    }
}
