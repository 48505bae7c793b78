/*
 * Immutable outcome of one part of a double attack: how the player responded, plus hit and damage
 * flags. Any response other than InvalidOrNoResponse counts as correct.
 */
using UnityEngine;

public class DoubleAttackResult
{
    public DoubleAttackResponseType ResponseType { get; }
    public bool LandedHit { get; }
    public bool DealtDamage { get; }
    public bool CorrectResponse => ResponseType != DoubleAttackResponseType.InvalidOrNoResponse;

    public DoubleAttackResult(DoubleAttackResponseType responseType, bool landedHit, bool dealtDamage)
    {
        ResponseType = responseType;
        LandedHit = landedHit;
        DealtDamage = dealtDamage;
    }

    public enum DoubleAttackResponseType
    {
        PerfectBlock,
        AlternativeBlock,
        InvalidOrNoResponse
    }
}
