/*
 * Declares an empty save data asset creatable from the asset menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "GameSaveData")]
public class GameSaveData : ScriptableObject
{
}
