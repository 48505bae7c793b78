/*
 * Combat tutorial asking the player to throw a set number of times, feeding the ThrowPower perform
 * event into PerformActionXTimesTutorialBehaviour.
 */
using UnityEngine;
using UnityEngine.Localization;
using MibeNo.MovementSystems;

[CreateAssetMenu(menuName = "Tutorial/Combat/Throw attack")]
public class ThrowTutorial : CombatTutorial
{
    [SerializeField]
    int requiredPerforms = 1;
    [SerializeField]
    LocalizedStringWithArgsInline performKickInstruction;
    [SerializeField]
    LocalizedString finishEnemiesInstruction;

    PerformActionXTimesTutorialBehaviour performActionXTimesTutorialBehaviour;
    public override void OnCombatStart(CombatManager combatManager)
    {
        var player = combatManager.Player.GetComponent<Player>();
        // ThrowPower's event is typed with ThrowAction.Result. It goes through
        // ActionReferenceMapper<ThrowAction.Result> and CreateActionReference to become the plain
        // ActionReference the behaviour takes.
        ActionReference perforamThrowRef = new ActionReferenceMapper<ThrowAction.Result>(
            a => { player.ThrowPower.OnPerform += a; },
            a => { player.ThrowPower.OnPerform -= a; }).CreateActionReference();
        // End and cancel forward to this instance, so OnCombatStart must have run first.
        performActionXTimesTutorialBehaviour = new PerformActionXTimesTutorialBehaviour(
            performKickInstruction.CreateLocalizedString(), finishEnemiesInstruction, perforamThrowRef, requiredPerforms);
        performActionXTimesTutorialBehaviour.OnCombatStart(combatManager);
    }

    public override void OnCombatEnd()
    {
        performActionXTimesTutorialBehaviour.OnCombatEnd();
    }

    public override void OnCombatCanceled()
    {
        performActionXTimesTutorialBehaviour.OnCombatCanceled();
    }
}
