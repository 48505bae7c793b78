/*
 * Caches one material per source image and optional tint, cloning a serialized template and
 * pointing it at a sprite's region of its texture or at a whole texture. Sprites and textures use
 * separate dictionaries with the same lookup pattern, so a repeated request returns the same
 * material object instead of a new clone. Both caches are emptied whenever the asset is enabled.
 */
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

[CreateAssetMenu(menuName = "SO/BloodDripMaterialProvider")]
public class BloodDripMaterialProvider : ScriptableObject
{
    [SerializeField] private Material materialTemplate;

    /// <summary>
    /// Keys pair the image with the nullable tint, so a request with no color and one with any
    /// color produce different cached materials.
    /// </summary>
    private Dictionary<(Sprite, Color?), Material> mapSpriteToMaterial = new();
    private Dictionary<(Texture2D, Color?), Material> mapTextureToMaterial = new();
    
    /// <summary>
    /// Clearing here means materials cached during an earlier enable of this asset are not handed
    /// out again.
    /// </summary>
    private void OnEnable()
    {
        mapSpriteToMaterial.Clear();
        mapTextureToMaterial.Clear();
    }

    public Material GetMaterialFor(Sprite sprite, Color? color)
    {
        if (mapSpriteToMaterial.ContainsKey((sprite, color)))
        {
            return mapSpriteToMaterial[(sprite, color)];
        }
        
        var material = Instantiate(materialTemplate);
        material.SetTexture("Base_Map", sprite.texture);
        material.SetVector("_UVRect", SpriteUtils.GetUVRect(sprite));
        // Without a tint the color set on the template is kept.
        if (color != null)
        {
            material.SetColor("_Color", color.Value);
        }
        mapSpriteToMaterial[(sprite, color)] = material;
        return material;
    }
    
    public Material GetMaterialFor(Texture2D texture, Color? color)
    {
        if (mapTextureToMaterial.ContainsKey((texture, color)))
        {
            return mapTextureToMaterial[(texture, color)];
        }
        
        var material = Instantiate(materialTemplate);
        material.SetTexture("Base_Map", texture);
        // A plain texture is used whole, so the UV rectangle spans 0 to 1 on both axes.
        material.SetVector("_UVRect", new Vector4(0, 0, 1, 1));
        if (color != null)
        {
            material.SetColor("_Color", color.Value);
        }
        mapTextureToMaterial[(texture, color)] = material;
        return material;
    }

    [Button]
    private void PrintExistingMaterials()
    {
        var resultsList = new List<string>();
        resultsList.AddRange(mapSpriteToMaterial.Select(x => $"Sprite: {x.Key.Item1} Color: {x.Key.Item2}"));
        resultsList.AddRange(mapTextureToMaterial.Select(x => $"Texture: {x.Key.Item1} Color: {x.Key.Item2}"));
        Debug.Log("Blood drip materials:\n" + string.Join("\n", resultsList));
    }
}
