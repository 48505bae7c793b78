/*
 * Advances a shader float each frame at a set rate, animating this renderer's fog material.
 */
using UnityEngine;

public class ClubFog : MonoBehaviour
{
    [SerializeField]
    private MeshRenderer meshRenderer;

    [SerializeField]
    private float speed = 1f;

    private float offset;

    private void Awake()
    {
        // A random starting offset keeps separate fog instances out of step with each other.
        offset = UnityEngine.Random.Range(0f, 1000f);
    }

    private void Update()
    {
        offset += speed * Time.deltaTime;
        meshRenderer.material.SetFloat("_Offset", offset);
    }
}
