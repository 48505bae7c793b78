/*
 * Relays the mouse callbacks Unity sends for this object's collider to its children by
 * broadcasting a message with the same method name into each direct child's hierarchy. Children
 * can therefore react to pointer events on the parent's collider. This object itself is not
 * messaged again.
 */
using UnityEngine;

namespace MibeNo.UI.Input
{
    [RequireComponent(typeof(Rigidbody))]
    public class SendMouseEventsToChildren : MonoBehaviour
    {
        private void OnMouseDown()
        {
            BroadcastToChildren(nameof(OnMouseDown));
        }

        private void OnMouseUp()
        {
            BroadcastToChildren(nameof(OnMouseUp));
        }

        private void OnMouseUpAsButton()
        {
            BroadcastToChildren(nameof(OnMouseUpAsButton));
        }

        private void OnMouseOver()
        {
            BroadcastToChildren(nameof(OnMouseOver));
        }

        private void OnMouseExit()
        {
            BroadcastToChildren(nameof(OnMouseExit));
        }

        private void OnMouseEnter()
        {
            BroadcastToChildren(nameof(OnMouseEnter));
        }

        private void OnMouseDrag()
        {
            BroadcastToChildren(nameof(OnMouseDrag));
        }

        private void BroadcastToChildren(string methodName)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                // BroadcastMessage also reaches each child's descendants; DontRequireReceiver
                // keeps objects that lack the method from raising an error.
                transform.GetChild(i).BroadcastMessage(methodName, options: SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
