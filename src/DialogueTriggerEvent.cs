/*
 * Event asset that carries a Dialogue; the dialogue manager shows each dialogue raised through it.
 */
using MibeNo.Dialogues;
using UnityEngine;
using Utility.Events;

[CreateAssetMenu(menuName = "SO/Events/DialogueTrigger")]
public class DialogueTriggerEvent : BaseEvent<Dialogue>
{
}
