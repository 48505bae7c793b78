/*
 * Runs in edit mode as well as play mode and holds two timing values.
 */
using UnityEngine;

[ExecuteAlways]
public class CreditsScreenRebuilder : MonoBehaviour
{
    private float lastUpdateTime = 0;
    private float updatePeriod = 1;
}
