/*
 * Stores the two callbacks registered with an IEnemyAttack. PerformRegisteredAttacks calls
 * OnReponse when a response exists, otherwise OnPass.
 */
using System;

public partial class CombatManager
{
    private class RegisteredAttackData
    {
        public Action<AttackResponse> OnReponse { get; }
        public Action OnPass { get; }
        public RegisteredAttackData(Action<AttackResponse> onReponse, Action onPass)
        {
            OnReponse = onReponse;
            OnPass = onPass;
        }
    }
}
