/*
 * Asset of read-only lookups for an animator controller: the motion and base speed for each state
 * name, and the state name for each state hash.
 */
using System;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;
using SerializableDictionaryLib;

[CreateAssetMenu(menuName = "SO/Animator Controller Data")]
public class AnimatorControllerData : ScriptableObject
{
    [SerializeField, ReadOnly] StatesMotionsDict statesMotions;
    [SerializeField, ReadOnly] StatesSpeedsDict statesSpeeds;
    [SerializeField, ReadOnly] IntToStringDict stateHashToNameMap;

    #region Subclasses

    /// <summary>
    /// These concrete subclasses give Unity a non-generic type to serialize for each dictionary.
    /// </summary>
    [Serializable]
    private class StatesMotionsDict : SerializableDictionary<string, Motion>
    {
    }

    [Serializable]
    private class StatesSpeedsDict : SerializableDictionary<string, float>
    {
    }

    [Serializable]
    private class IntToStringDict : SerializableDictionary<int, string>
    {
    }

    #endregion

    public Motion GetStateMotion(string state)
    {
        return statesMotions[state];
    }

    public float GetStateBaseSpeed(string state)
    {
        return statesSpeeds[state];
    }

    public const string SpeedParamPrefix = "SpeedParam_";

    /// <summary>
    /// Speed parameter names are built from the prefix, so the state "Attack" maps to
    /// "SpeedParam_Attack".
    /// </summary>
    public string GetSpeedParameterName(string stateName)
    {
        return SpeedParamPrefix + stateName;
    }

    public string GetStateNameFromHash(int stateHash)
    {
        return stateHashToNameMap[stateHash];
    }
}
