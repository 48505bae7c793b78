/*
 * Shows a debug screen that, while visible, rebuilds every frame an indented text dump of the
 * enemy AI: each normal group's cooldown, fighting and planned enemy and member IDs, then each
 * registered enemy's AI flags. It registers itself with the debug UI manager on Start, and that
 * manager toggles the content object through Show and Hide. CanShow requires a gameplay manager
 * instance.
 */
using TMPro;
using UnityEngine;

public class EnemyAIDebugScreen : MonoBehaviour, DebugUIManager.IScreen
{
    [SerializeField] GameObject content = null;
    [SerializeField] TextMeshProUGUI text = null;
    
    public bool CanShow() => Singleton<GameplayManager>.GetInstance() != null;

    private void Start()
    {
        // Content starts hidden until Show is called.
        content.gameObject.SetActive(false);
        Singleton<DebugUIManager>.GetInstance().RegisterScreen(this);
    }

    public void Show() => content.SetActive(true);

    public void Hide() => content.SetActive(false);

    private void Update()
    {
        // Skips the whole dump while the content is hidden, so the screen costs nothing when not
        // shown.
        if (content.activeInHierarchy == false) return;
        
        CombatManager combatManager = Singleton<GameplayManager>.GetInstance().CombatManager;
        var enemyGroupBrain = combatManager.EnemiesDirector.NormalGroupBrain;

        var builder = new DebugTextBuilder();
        
        builder.AppendLine("Group brain:");
        builder.IncreaseIndent();
        
        // Starts at -1 so the increment at the top of the loop numbers the first group 0.
        int i = -1;
        foreach (EnemyAISystems.NormalGroupBrain.EnemyGroupContext context in enemyGroupBrain.GroupContexts)
        {
            i++;
            
            builder.AppendLine($"Group {i}");
            builder.IncreaseIndent();
            
            builder.AppendLine($"Cooldown: {context.cooldown}");
            // With no enemy assigned, the null-conditional yields null and the line prints an
            // empty ID.
            builder.AppendLine($"Currently fighting enemy: {context.CurrentlyFightingEnemy?.GetInstanceID()}");
            builder.AppendLine($"Planned enemy: {context.PlannedEnemy?.GetInstanceID()}");
            builder.AppendLine($"Enemies:");
            
            builder.IncreaseIndent();

            foreach (EnemyController enemy in context.getEnemies())
            {
                builder.AppendLine($"{enemy?.GetInstanceID()}");
            }
            
            // The two decreases close the member-list indent and the group indent, returning to
            // the group brain level.
            builder.DecreaseIndent();
            builder.DecreaseIndent();
        }
        
        builder.DecreaseIndent();
        
        builder.AppendLine();
        builder.AppendLine("All enemies:");
        builder.IncreaseIndent();
        
        foreach (EnemyController enemy in combatManager.RegisteredEnemies)
        {
            builder.AppendLine($"{enemy?.GetInstanceID()}:");
            builder.IncreaseIndent();
            builder.AppendLine($"Use secondary AI group: {enemy.AI.UseSecondaryAIGroup}");
            builder.AppendLine($"Participate in combat: {enemy.AI.ParticipateInCombat}");
            builder.AppendLine($"Marked interrupted: {enemy.AI.MarkedInterrupted}");
            builder.DecreaseIndent();
        }

        builder.DecreaseIndent();

        // Replaces the whole text each frame rather than appending to it.
        text.text = builder.Build();
    }
}
