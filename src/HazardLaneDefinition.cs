using UnityEngine;

/// <summary>
/// The stretch of a traffic lane where a passing vehicle is dangerous, given by two points placed
/// in the level. Vehicles drive from the start point towards the end point.
/// </summary>
public class HazardLaneDefinition : MonoBehaviour
{
    [SerializeField] private Transform activeAreaStart;
    [SerializeField] private Transform activeAreaEnd;

    public Vector3 StartPoint => activeAreaStart.position;
    public Vector3 EndPoint => activeAreaEnd.position;

    /// <summary>
    /// Unit vector from the start point to the end point.
    /// </summary>
    public Vector3 ActiveAreaDirection => (EndPoint - StartPoint).normalized;

    public float ActiveAreaDistance => Vector3.Distance(StartPoint, EndPoint);
}
