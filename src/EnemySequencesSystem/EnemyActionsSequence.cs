/*
 * Editor-created asset holding an ordered array of action definitions, exposed as a read-only list
 * that wraps the array without copying it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EnemySequencesSystem
{
	[CreateAssetMenu(menuName = "Content/Enemies/ActionsSequence")]
	public class EnemyActionsSequence : ScriptableObject
	{
		[SerializeField] private EnemyActionDefinition[] sequence;
		public IReadOnlyList<EnemyActionDefinition> ActionsDefinitions => sequence;
	}
}
