using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class CustomizedCustomer : MonoBehaviour
{
    [SerializeField] private ColorCustomization[] colorCustomizations;

    /// <summary>
    /// Applies each listed color to one material slot of its renderer through ProPixelizerMaterial.
    /// Set stores a copy of the array, so later changes to the caller's array have no effect.
    /// </summary>
    private void Start()
    {
        foreach (var customization in colorCustomizations)
        {
            // Entries without a renderer are skipped.
            if (customization.renderer != null)
            {
                // Accessing .materials instantiates per-renderer material copies, so each customer
                // is tinted independently.
                var proPixelizerMaterial = new ProPixelizerMaterial(customization.renderer.materials[customization.materialIndex]);
                proPixelizerMaterial.SetColor(customization.color);
            }
        }
    }

    public void Set(ColorCustomization[] colorCustomizations)
    {
        this.colorCustomizations = colorCustomizations.ToArray();
    }
    
    [Serializable]
    public class ColorCustomization
    {
        [SerializeField] public Renderer renderer;
        [SerializeField] public int materialIndex;
        [SerializeField] public Color color;
        
        /// <summary>
        /// Lets CustomerTemplate build entries at runtime, outside the inspector.
        /// </summary>
        public ColorCustomization(Renderer renderer, int materialIndex, Color color)
        {
            this.renderer = renderer;
            this.materialIndex = materialIndex;
            this.color = color;
        }
    }
}
