/*
 * Declares a MonoBehaviour component that has no fields or methods.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace MibeNo.MovementSystems
{
    public class PlayerEvents : MonoBehaviour
    {
    }
}
