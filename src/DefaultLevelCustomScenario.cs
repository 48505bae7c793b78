/*
 * Declares the contract for scenario components that build a level's intro and combat timeline
 * from the level instance, neighbouring levels and flow callbacks.
 */
using System;
using UnityEngine;

public abstract class DefaultLevelCustomScenario : MonoBehaviour
{
  public abstract TimelinePlayer CreateTimeline(
      DefaultLevelInstance levelInstance,
      DefaultLevel currentLevel,
      Level previousLevel,
      Action onFinished,
      Action performLevelTransition,
      ActionReference beatEvent,
      Action onCombatStart,
      bool skipIntro);
}
