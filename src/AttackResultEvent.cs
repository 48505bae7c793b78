/*
 * ScriptableObject event asset carrying AttackResult values, created from the asset menu.
 */
using UnityEngine;
using Utility.Events;

[CreateAssetMenu(menuName = "SO/Events/AttackResult")]
public class AttackResultEvent : BaseEvent<AttackResult>
{
}
