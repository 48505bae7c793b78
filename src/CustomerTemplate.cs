/*
 * Spawns a customer from this template. It clones the template, adds a CustomerInstance, and adds
 * a CustomizedCustomer holding one random color for each configured renderer slot. It then removes
 * the cloned template component and sets the given controller and state on the first Animator
 * found on the clone or its children.
 */
using System;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;
using Utility;

public class CustomerTemplate : MonoBehaviour
{
    [SerializeField] private MeshColorCustomization[] colorCustomizations;

    public CustomerInstance Spawn(RuntimeAnimatorController animatorController, string animationName)
    {
        var newInstance = Instantiate(this);
        
        var customerInstance = newInstance.AddComponent<CustomerInstance>();
        // Reads the clone's own renderer references, so the colors apply to the clone's meshes,
        // not the template's.
        customerInstance.AddComponent<CustomizedCustomer>().Set(newInstance.colorCustomizations.Select(x => new CustomizedCustomer.ColorCustomization(x.renderer, x.materialIndex, x.colors.RandomElement())).ToArray());
            
        // Destroys only the CustomerTemplate component on the clone, not its GameObject, after its
        // color data has been read.
        DestroyImmediate(newInstance);

        var instanceAnimator = customerInstance.GetComponentInChildren<Animator>();
        
        instanceAnimator.runtimeAnimatorController = animatorController;
        customerInstance.Set(instanceAnimator, animationName);

        return customerInstance;
    }
    
    [Serializable]
    public class MeshColorCustomization
    {
        [SerializeField] public Renderer renderer;
        [SerializeField] public int materialIndex;
        [SerializeField] public Color[] colors = new Color[0];
    }
}
