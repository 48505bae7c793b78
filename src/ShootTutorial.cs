/*
 * Combat tutorial asking the player to shoot a set number of times, leaving counting and toasts to
 * PerformActionXTimesTutorialBehaviour.
 */
using UnityEngine;
using UnityEngine.Localization;
using MibeNo.MovementSystems;

[CreateAssetMenu(menuName = "Tutorial/Combat/Shoot attack")]
public class ShootTutorial : CombatTutorial
{
    [SerializeField]
    int requiredPerforms = 1;
    [SerializeField]
    LocalizedStringWithArgsInline performShotInstruction;
    [SerializeField]
    LocalizedString finishEnemiesInstruction;

    PerformActionXTimesTutorialBehaviour performActionXTimesTutorialBehaviour;
    public override void OnCombatStart(CombatManager combatManager)
    {
        var player = combatManager.Player.GetComponent<Player>();
        // The shoot event is wrapped directly in an ActionReference from its add and remove
        // lambdas, with no mapping or testing step.
        var shootActionRef = new ActionReference(
            a => { player.Shoot.OnPerform += a; }, 
            a => { player.Shoot.OnPerform -= a; });

        // A fresh behaviour per combat; with requiredPerforms at its default of 1 the toast shows
        // no counter.
        performActionXTimesTutorialBehaviour = new PerformActionXTimesTutorialBehaviour(
            performShotInstruction.CreateLocalizedString(), finishEnemiesInstruction, shootActionRef, requiredPerforms);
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
