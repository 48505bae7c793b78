/*
 * Base asset type that turns designer data into a new runtime sequence action, given a combat
 * toolkit.
 */
using UnityEngine;

namespace EnemySequencesSystem
{
	public abstract class EnemyActionDefinition : ScriptableObject
	{
		public abstract EnemySequenceAction CreateAction(CombatToolkit combatToolkit);
		
		protected const string SOMenuName = "Content/Enemies/Action definitions/";
	}
}
