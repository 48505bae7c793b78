/*
 * A button controller specialised for FloatingButton; all of its behaviour comes from
 * BaseButtonsController.
 */
using UnityEngine;

public class FloatingButtonsController : BaseButtonsController<FloatingButton>
{
}
