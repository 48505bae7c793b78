/*
 * Enumerates the rig bone slots that mesh attachments can target, such as head, spine and hands.
 */
namespace CharacterCreation
{
    public enum RigBone
    {
        Root,
        Head,
        Neck,
        Spine1,
        Spine2,
        Spine3,
        LeftHand,
        RightHand, 
        Hips,
    }
}
