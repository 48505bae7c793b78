/*
 * Button navigation specialised for FloatingButton; all of its behaviour comes from
 * ButtonsNavigation.
 */
using UnityEngine;

public class FloatingButtonsNavigation : ButtonsNavigation<FloatingButton>
{
}
