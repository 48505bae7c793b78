/*
 * Marks a weapon object, which CharacterModel finds and shows or hides.
 */
using UnityEngine;

public class CharacterWeaponMarker : MonoBehaviour
{
    private void Start()
    {
        
    }

    private void Update()
    {
    }
}
