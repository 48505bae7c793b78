/// <summary>
/// Tutorial hooks called when combat starts, ends, or is canceled.
/// </summary>
public interface ICombatTutorial
{
    void OnCombatStart(CombatManager combatManager);

    void OnCombatEnd();

    void OnCombatCanceled();
}
