/*
 * Declares an empty MonoBehaviour component with no fields or behaviour.
 */
using EnemySequencesSystem;
using UnityEngine;
using static EnemyDefinition;

public class EnemiesController : MonoBehaviour
{
}
