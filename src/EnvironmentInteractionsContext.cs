/*
 * Gathers a target's interactables, dialogue triggers and level exits, and switches them all off
 * or on together by registering or unregistering this context as their deactivator. Configure
 * fills the serialized arrays, so the other two methods act on whatever Configure last found.
 */
using UnityEngine;

[System.Serializable]
public class EnvironmentInteractionsContext
{
  [SerializeField, HideInInspector] private InteractableEnvironment[] interactableObjects;
  [SerializeField, HideInInspector] private DialogueTrigger[] dialogueTriggers;
  [SerializeField, HideInInspector] private LevelExit[] levelExits;

  public void Configure(GameObject target)
  {
    interactableObjects = target.GetComponentsInChildren<InteractableEnvironment>();
    dialogueTriggers = target.GetComponentsInChildren<DialogueTrigger>();
    levelExits = target.GetComponentsInChildren<LevelExit>();
  }

  public void DisableInteractions()
  {
    // The context itself is the deactivator key, so a LevelExit, which stores keys in a HashSet,
    // counts repeated disables once and is released by a single EnableInteractions.
    foreach (InteractableEnvironment i in interactableObjects)
      i.RegisterDeactivator(this);
    foreach (DialogueTrigger i in dialogueTriggers)
      i.RegisterDeactivator(this);
    foreach (LevelExit i in levelExits)
      i.RegisterDeactivator(this);
  }

  public void EnableInteractions()
  {
    foreach (InteractableEnvironment i in interactableObjects)
      i.UnregisterDeactivator(this);
    foreach (DialogueTrigger i in dialogueTriggers)
      i.UnregisterDeactivator(this);
    foreach (LevelExit i in levelExits)
      i.UnregisterDeactivator(this);
  }
}
