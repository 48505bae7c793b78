/*
 * Content asset describing a level's starting abilities and its combat as nested groups: each
 * combat group holds enemy groups, and each enemy group lists enemies to spawn plus a condition on
 * the number of enemies still alive.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Content/Level config")]
public class LevelConfig : ScriptableObject
{
  [SerializeField] bool startWithMaxFlow = false;
  [SerializeField] bool unlockThrow = false;
  [SerializeField] bool unlockShootAttack = false;
  [SerializeField] bool unlockKickAttack = false;
  [SerializeField] List<CombatGroup> combatGroups;

  public System.Collections.Generic.IReadOnlyList<CombatGroup> CombatGroups => combatGroups;
  public bool StartWithMaxFlow => startWithMaxFlow;
  public bool UnlockThrow => unlockThrow;
  public bool UnlockShootAttack => unlockShootAttack;
  public bool UnlockKickAttack => unlockKickAttack;

  [System.Serializable]
  public class CombatGroup
  {
    [SerializeField] List<EnemiesGroup> enemiesGroups;
    public System.Collections.Generic.IReadOnlyList<EnemiesGroup> EnemiesGroups => enemiesGroups;

    public void SetEnemiesGroups(List<EnemiesGroup> enemiesGroups)
    {
      // Copies the given list, so later changes to the caller's list do not affect this group.
      this.enemiesGroups = new List<EnemiesGroup>(enemiesGroups);
    }
  }

  [System.Serializable]
  public class EnemiesGroup
  {
    [SerializeField] private List<EnemySpawnData> enemySpawnDatas;
    [field: SerializeField] public SpawnCondition SpawnCondition { get; private set; }
    
    public System.Collections.Generic.IReadOnlyList<EnemySpawnData> EnemySpawnDatas => enemySpawnDatas;
  }

  [System.Serializable]
  public class EnemySpawnData
  {
    [field: SerializeField] public EnemyDefinition EnemyDefinition { get; private set; }
    /// <summary>
    /// Defaults to -1 when no index is set in the asset.
    /// </summary>
    [field: SerializeField] public int SpawnPointIndex { get; private set; } = -1;
  }
  
  [System.Serializable]
  public class SpawnCondition
  {
    public enum Comparison
    {
      GreaterOrEqualThan,
      LessOrEqualThan,
    }

    /// <summary>
    /// With these defaults, comparison LessOrEqualThan and a count of 0, the condition is met only
    /// when no enemies are alive.
    /// </summary>
    [SerializeField] Comparison comparison = Comparison.LessOrEqualThan;
    [SerializeField] int totalAliveEnemies;
 
    /// <summary>
    /// Compares the number of enemies passed in against totalAliveEnemies; for example, with
    /// GreaterOrEqualThan and a threshold of 3, a list of 2 enemies gives false and 3 gives true.
    /// </summary>
    public bool Met(System.Collections.Generic.IReadOnlyList<EnemyController> enemies)
    {
      if (comparison == Comparison.GreaterOrEqualThan) {
        return enemies.Count >= totalAliveEnemies;
      }
      if (comparison == Comparison.LessOrEqualThan) {
        return enemies.Count <= totalAliveEnemies;
      }
    
      // Reached only for an enum value outside the two defined members.
      throw new System.NotImplementedException();
    }
  }
}
