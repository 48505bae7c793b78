/*
 * Fits a destruction particle effect to a given mesh renderer and plays it. Play sets the root
 * stop action, then MatchShape moves the effect onto the renderer's pose and sizes the fragment
 * and smoke emitter shapes and bursts from its local bounds, and MatchColor derives fragment start
 * colors from the renderer's material or texture. Colors come from a precomputed
 * AdaptiveDestructionParticlesMeshData component when one is present, otherwise from sampling mesh
 * UVs against a readable texture. The effect's own game object is destroyed when the root's
 * CustomUpdateParticles raises OnDestroy.
 */
using System;
using UnityEngine;
using MibeNo.Utility;
using System.Linq;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class AdaptiveDestructionParticles : MonoBehaviour
{
    [SerializeField] ParticleSystem rootParticleSystem;
    [SerializeField] ParticleSystem fragmentsParticleSystem;
    [SerializeField] ParticleSystem smokeParticleSystem;

    /// <summary>
    /// Fragment particles per cubic unit of emitter shape volume; smokeDensity plays the same role
    /// for the smoke burst.
    /// </summary>
    [SerializeField] float particlesDensity = 15;
    [SerializeField] float smokeDensity = 1;

    public void Play(MeshRenderer meshRenderer, ParticleSystemStopAction stopAction, bool useSmoke = true)
    {
        rootParticleSystem.SetStopAction(stopAction);
        MatchShape(meshRenderer);
        MatchColor(meshRenderer);


        smokeParticleSystem.gameObject.SetActive(useSmoke);

        var updateParticles = rootParticleSystem.GetComponent<CustomUpdateParticles>();
        // The handler is added on every Play call, and the whole effect object goes away when the
        // root particle update component signals its end.
        updateParticles.OnDestroy += () => Destroy(gameObject);
        updateParticles.Play();
    }

    public void MatchShape(MeshRenderer meshRenderer)
    {
        MatchParticleSystemShape(fragmentsParticleSystem, meshRenderer, 1);
        // Smoke uses 0.8 of the bounds, so it is emitted from a slightly smaller box than the
        // fragments.
        MatchParticleSystemShape(smokeParticleSystem, meshRenderer, 0.8f);


        //Calculate Count
        var fragmentsParticlesEmission = fragmentsParticleSystem.emission;
        var fragmentsParticlesShape = fragmentsParticleSystem.shape;

        // Burst count is shape volume times density; a 2x1x1 box at density 15 gives 30 fragments.
        var count = Mathf.RoundToInt(fragmentsParticlesShape.scale.x * fragmentsParticlesShape.scale.y *
                                     fragmentsParticlesShape.scale.z * particlesDensity);

        // Flat or tiny meshes whose volume rounds to almost nothing still get at least 3
        // fragments.
        count = Mathf.Max(count, 3);

        fragmentsParticlesEmission.SetBurst(0, new ParticleSystem.Burst { count = count });

        var smokeParticlesShape = smokeParticleSystem.shape;
        var areaSize = smokeParticlesShape.scale.x * smokeParticlesShape.scale.y * smokeParticlesShape.scale.z *
                       smokeDensity;

        // Start Size
        var innerSideSize = Mathf.Min(smokeParticlesShape.scale.x, smokeParticlesShape.scale.y,
            smokeParticlesShape.scale.z, 0.5f);
        var smokeParticlesMain = smokeParticleSystem.main;
        var smokeDensityMultiplier = 6;
        // Start size ranges from 3 to 6 times that side; a side of 0.5 gives 1.5 to 3.
        smokeParticlesMain.startSize = new ParticleSystem.MinMaxCurve(
            innerSideSize * 0.5f * smokeDensityMultiplier,
            innerSideSize * smokeDensityMultiplier
        );


        // Emission Count
        var smokeEmission = smokeParticleSystem.emission;
        // A 2x2x2 smoke box at smokeDensity 1 has volume 8 and side 0.5, giving 16 puffs before
        // clamping to 3..50.
        var smokeCount = Mathf.RoundToInt(areaSize / innerSideSize);
        smokeCount = Mathf.Clamp(smokeCount, 3, 50);
        // A single burst ensures only burst index 0 fires.
        smokeEmission.burstCount = 1;
        smokeEmission.SetBurst(0, new ParticleSystem.Burst() { count = smokeCount });
    }

    /// <summary>
    /// Places the whole effect at the mesh's world position and rotation and resets the emitter to
    /// the effect's origin. It then offsets the emitter shape by the bounds center and sizes it by
    /// the bounds size, both multiplied by the renderer's lossy scale to get world-sized values.
    /// Because it runs once per emitter, the root transform is set twice to the same pose.
    /// </summary>
    private void MatchParticleSystemShape(ParticleSystem particleSystem, MeshRenderer meshRenderer,
        float scaleMultiplier = 1)
    {
        particleSystem.transform.localPosition = Vector3.zero;
        particleSystem.transform.localRotation = Quaternion.identity;
        transform.position = meshRenderer.transform.position;
        transform.rotation = meshRenderer.transform.rotation;

        var particlesShape = particleSystem.shape;
        particlesShape.position = Vector3.Scale(meshRenderer.localBounds.center, meshRenderer.transform.lossyScale);
        particlesShape.scale = Vector3.Scale(meshRenderer.localBounds.size * scaleMultiplier,
            meshRenderer.transform.lossyScale);
        particlesShape.rotation = Quaternion.identity.eulerAngles;
    }

    public void MatchColor(MeshRenderer meshRenderer)
    {
        // Limits both texture samples and gradient keys; Unity gradients accept at most eight
        // color keys.
        var colorsCount = 8;

        var meshFilter = meshRenderer.GetComponent<MeshFilter>();
        var fragmentsParticlesMaterial =
            new ProPixelizerMaterial(fragmentsParticleSystem.GetComponent<ParticleSystemRenderer>().material);
        var yieldMeshMaterial = new ProPixelizerMaterial(meshRenderer.sharedMaterial);

        Texture2D texture = null;
        Color color = Color.black;

        // ProPixelizer materials supply texture, color and ambient light through the wrapper, and
        // the ambient light is copied to the fragment material; other materials use the standard
        // main texture and color.
        if (yieldMeshMaterial.IsProPixelizer())
        {
            texture = yieldMeshMaterial.GetTexture();
            color = yieldMeshMaterial.GetColor();
            fragmentsParticlesMaterial.SetAmientLight(yieldMeshMaterial.GetAmbientLight());
        }
        else
        {
            texture = meshRenderer.sharedMaterial.mainTexture as Texture2D;
            color = meshRenderer.sharedMaterial.color;
        }

        Color[] evaluatedColors;
        if (texture == null)
        {
            //If no texture - get it from material color only
            evaluatedColors = new[] { color };
        }
        else
        {
            Color[] overrideColors = null;
            // If the mesh holds a component with prepared colors - use it
            var meshData = meshRenderer.GetComponent<AdaptiveDestructionParticlesMeshData>();
            if (meshData != null)
            {
                overrideColors = meshData.SampledTextureColors;
            }

            // Sampling needs CPU-readable pixels, so without precomputed colors an unreadable
            // texture logs an error and returns before any start color is set.
            if (overrideColors == null && !texture.isReadable)
            {
                Debug.LogError("Texture is not readable: " + texture.name);
                return;
            }

            if (overrideColors == null)
            {
                overrideColors = SampleTexture(meshFilter, texture, colorsCount);
            }

            // Tinting works on a copy, leaving the array stored on the mesh data component
            // unchanged.
            evaluatedColors = overrideColors.ToArray();
            // Apply mesh tint color
            for (int i = 0; i < evaluatedColors.Length; i++)
            {
                // Each sample is multiplied componentwise by the material color, so a white sample
                // under a red tint becomes red.
                evaluatedColors[i] *= color;
            }
        }


        var main = fragmentsParticleSystem.main;

        // Keys are spaced evenly from 0; four colors sit at 0, 0.25, 0.5 and 0.75.
        evaluatedColors = evaluatedColors.Take(colorsCount).ToArray();
        //Set gradient

        var colorOverLifetime = new Gradient
        {
            colorKeys = evaluatedColors.Select((x, i) =>
                new GradientColorKey(x, i / (float)evaluatedColors.Length)).ToArray()
        };
        // RandomColor mode picks a random point on the gradient for each particle, so fragments
        // take colors from among the sampled ones.
        main.startColor = new ParticleSystem.MinMaxGradient(colorOverLifetime) { mode = ParticleSystemGradientMode.RandomColor };
    }

    /// <summary>
    /// Reads sampledUVs evenly spaced entries of the mesh UV array and returns the texture pixel
    /// each one points to; with 8 samples and 400 UVs it reads indices 0, 50, up to 350.
    /// </summary>
    public static Color[] SampleTexture(MeshFilter meshFilter, Texture2D texture, int sampledUVs)
    {
        var colors = new Color[sampledUVs];
        for (int i = 0; i < sampledUVs; i++)
        {
            var index = Mathf.FloorToInt((float)i / sampledUVs * meshFilter.sharedMesh.uv.Length);
            index = Mathf.Clamp(index, 0, meshFilter.sharedMesh.uv.Length);
            var uv = meshFilter.sharedMesh.uv[index];
            var uvTexPoint = new Vector2Int(Mathf.FloorToInt(uv.x * texture.width),
                Mathf.FloorToInt(uv.y * texture.height));
            // UVs at 1 or outside 0..1 would map past the texture edge, and clamping keeps the
            // pixel inside it.
            uvTexPoint.x = Mathf.Clamp(uvTexPoint.x, 0, texture.width - 1);
            uvTexPoint.y = Mathf.Clamp(uvTexPoint.y, 0, texture.height - 1);
            colors[i] = texture.GetPixel(uvTexPoint.x, uvTexPoint.y);
        }

        return colors;
    }
}
