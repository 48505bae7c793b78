/*
 * Clones this blood decal at a given pose, using it as a template. Each Instantiate overload sets
 * the decal's width and height to the size, keeps its projection depth, and asks the material
 * provider for a material matching the sprite or texture and an optional colour.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class BloodDrip : MonoBehaviour
{
    [SerializeField] private DecalProjector decalProjector;
    [SerializeField] private BloodDripMaterialProvider bloodDripMaterialProvider;

    public BloodDrip Instantiate(Vector3 position, Quaternion rotation, float size, Sprite sprite,
        Config config = null)
    {
        BloodDrip newObj = Instantiate(this, position, rotation);
        newObj.Init(size, sprite, config);
        return newObj;
    }

    public BloodDrip Instantiate(Vector3 position, Quaternion rotation, float size, Texture2D texture, Config config = null)
    {
        BloodDrip newObj = Instantiate(this, position, rotation);
        newObj.Init(size, texture, config);
        return newObj;
    }

    private void Init(float size, Sprite sprite, Config config)
    {
        InitCommon(size, config);

        // A null config passes a null colour to the provider.
        decalProjector.material = bloodDripMaterialProvider.GetMaterialFor(sprite, config?.Color);
    }

    private void Init(float size, Texture2D texture, Config config)
    {
        InitCommon(size, config);

        decalProjector.material = bloodDripMaterialProvider.GetMaterialFor(texture, config?.Color);
    }

    private void InitCommon(float size, Config config)
    {
        decalProjector.size = new Vector3(size, size, decalProjector.size.z);
    }

    public class Config
    {
        public Color? Color { get; set; }
    }
}
