/*
 * Stores a copy of texture colors sampled ahead of time, so destruction particles can color a mesh
 * without reading its texture.
 */
using System.Linq;
using UnityEngine;

public class AdaptiveDestructionParticlesMeshData : MonoBehaviour
{
    [SerializeField] Color[] sampledTextureColors;
    public Color[] SampledTextureColors => sampledTextureColors;

    public void Init(Color[] sampledTextureColors)
    {
        this.sampledTextureColors = sampledTextureColors.ToArray();
    }
}
