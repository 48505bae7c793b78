/*
 * Sets up a combat tutorial step around the player's light attack combo: each combat start builds
 * a new PerformActionXTimesTutorialBehaviour from the instruction strings, the required count and
 * an action reference on the combo's OnPerform event. The predicate accepts only attacks whose
 * AttackResult has at least one target hit. End and cancel are forwarded to that behaviour.
 */
using UnityEngine;
using UnityEngine.Localization;
using MibeNo.MovementSystems;

[CreateAssetMenu(menuName = "Tutorial/Combat/Basic attack")]
public class AttackTutorial : CombatTutorial
{
    [SerializeField] private int requiredPerforms = 1;
    [SerializeField] private LocalizedStringWithArgsInline performAttackInstruction;
    [SerializeField] private LocalizedString finishEnemiesInstruction;
    private PerformActionXTimesTutorialBehaviour performActionXTimesTutorialBehaviour;

    public override void OnCombatStart(CombatManager combatManager)
    {
        Player player = combatManager.Player.GetComponent<Player>();
        performActionXTimesTutorialBehaviour = new PerformActionXTimesTutorialBehaviour(
            performAttackInstruction.CreateLocalizedString(),
            finishEnemiesInstruction,
            new TutorialActionReferenceMapper<AttackResult>(
                a => player.LightAttackCombo.OnPerform += a,
                a => player.LightAttackCombo.OnPerform -= a,
                attackResult => attackResult.TargetHits.Count > 0).CreateActionReference(),
            requiredPerforms);
        performActionXTimesTutorialBehaviour.OnCombatStart(combatManager);
    }

    public override void OnCombatEnd()
    {
        // Null-conditional so that an end or cancel arriving before any OnCombatStart does nothing
        // instead of throwing.
        performActionXTimesTutorialBehaviour?.OnCombatEnd();
    }

    public override void OnCombatCanceled()
    {
        performActionXTimesTutorialBehaviour?.OnCombatCanceled();
    }
}
