/*
 * Exposes the root, head and right-hand bones set in the inspector. GetBone looks one up by
 * RigBone value and returns null for any other value.
 */
using CharacterCreation;
using UnityEngine;

public class CharacterModelRig : MonoBehaviour
{
    [field: SerializeField]
    public Transform Root { get; private set; }
    [field: SerializeField]
    public Transform Head { get; private set; }
    [field: SerializeField]
    public Transform RightHand { get; private set; }

    public Transform GetBone(RigBone rigBone)
    {
        Transform target;
        switch (rigBone)
        {
            case RigBone.Root:
                target = Root;
                break;
            case RigBone.Head:
                target = Head;
                break;
            case RigBone.RightHand:
                target = RightHand;
                break;
            default:
                target = null;
                break;
        }

        return target;
    }
}
