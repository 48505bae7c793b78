/// <summary>
/// Finds the entities an attack reaches when aimed in a given direction.
/// </summary>
public interface IAttackShape
{
    Entity[] GetTargetsInRange(UnityEngine.Vector3 attackDirection);
}
