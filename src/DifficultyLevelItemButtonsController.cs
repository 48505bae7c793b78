/*
 * Binds the generic buttons controller to DifficultyLevelItem and adds nothing of its own.
 */
using UnityEngine;

public class DifficultyLevelItemButtonsController : BaseButtonsController<DifficultyLevelItem>
{
}
