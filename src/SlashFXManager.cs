/*
 * Clears the slash sprite in both Awake and Start. ShowLightSlash plays Slash1, Slash2 and so on
 * for indices 0, 1 and so on, restarting the state from time 0 on the base layer.
 */
using UnityEngine;

public class SlashFXManager : MonoBehaviour
{
    [SerializeField] private SpriteRenderer slashSpriteRenderer;
    [SerializeField] private Animator animator;

    private void Awake()
    {
        slashSpriteRenderer.sprite = null;
    }

    private void Start()
    {
        slashSpriteRenderer.sprite = null;
    }

    public void ShowLightSlash(int slashIndex)
    {
        animator.Play($"Slash{slashIndex + 1}", animator.GetLayerIndex("Base Layer"), 0f);
    }
}
