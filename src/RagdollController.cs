/*
 * Caches a hierarchy's Rigidbodies and their colliders. It then switches them between kinematic
 * and physics-driven, sets velocity or drag on all of them, or strips the ragdoll components.
 * bones and boneColliders are parallel arrays filled together by FindBones, which must run before
 * Enable or Disable.
 */
using System;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

public class RagdollController : MonoBehaviour {
    [SerializeField, ReadOnly]
    private Rigidbody[] bones;
    [SerializeField, ReadOnly]
    private Collider[] boneColliders;
    
    [Button(enabledMode:EButtonEnableMode.Always)]
    public void FindBones() {
        bones = GetComponentsInChildren<Rigidbody>();
        // Each entry shares its index with bones; a bone without a Collider gets null, which
        // Enable and Disable skip.
        boneColliders = bones.Select(x => x.GetComponent<Collider>()).ToArray();
    }
    [Button(enabledMode:EButtonEnableMode.Always)]
    public void Enable() {
        for (int i = 0; i < bones.Length; i++) {
            Rigidbody bone = bones[i];
            bone.isKinematic = false;
            // Clears motion left over from before, so the body starts from rest when physics takes
            // over.
            bone.velocity = Vector3.zero;
            bone.angularVelocity = Vector3.zero;
            if (boneColliders[i] != null) {
                boneColliders[i].enabled = true;
            }
        }
    }
    [Button(enabledMode:EButtonEnableMode.Always)]
    public void Disable() {
        for (int i = 0; i < bones.Length; i++) {
            bones[i].isKinematic = true;
            if (boneColliders[i] != null) {
                boneColliders[i].enabled = false;
            }
        }
    }

    public void RemoveRagdoll() {
        FindBones();
        foreach (Rigidbody bone in bones) {
            var colliders = bone.GetComponents<Collider>();
            var joints = bone.GetComponents<Joint>();
            // Destroy only works in play mode, so edit-mode calls use DestroyImmediate.
            Action<Component> destroyFunc = Application.isPlaying ? Destroy : DestroyImmediate;
            
            // Joints go first because a Joint requires a Rigidbody on its object, and Unity will
            // not remove a component that another component requires.
            foreach (var joint in joints) {
                destroyFunc.Invoke(joint);
            }
            foreach (var collider in colliders) {
                destroyFunc.Invoke(collider);
            }

            destroyFunc.Invoke(bone);
        }
        bones = new Rigidbody[] { };
        boneColliders = new Collider[] { };
    }

    public void SetVelocity(Vector3 velocity) {
        foreach (Rigidbody bone in bones) {
            bone.velocity = velocity;
        }
    }
    
    public void SetAngularVelocityToBones(Vector3 velocity) {
        foreach (Rigidbody rb in bones) {
            rb.angularVelocity = velocity;
        }
    }

    public void SetDrag(float drag) {
        foreach (var rb in bones) {
            rb.drag = drag;
        }
    }
}
