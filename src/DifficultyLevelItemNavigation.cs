/*
 * Binds the generic button navigation to DifficultyLevelItem and adds nothing of its own.
 */
using UnityEngine;

public class DifficultyLevelItemNavigation : ButtonsNavigation<DifficultyLevelItem>
{
}
