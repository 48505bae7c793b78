/*
 * Declares a read-only GameObject User for types tied to a using object.
 */
using UnityEngine;

public interface IHasUser
{
    public GameObject User { get; }
}
