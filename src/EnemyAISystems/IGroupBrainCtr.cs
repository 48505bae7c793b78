/*
 * Serializable container holding an IGroupBrain reference.
 */
using Assets.IUnified;
namespace EnemyAISystems
{
	[System.Serializable]
	public class IGroupBrainCtr : IUnifiedContainer<IGroupBrain>
	{
	}
}
