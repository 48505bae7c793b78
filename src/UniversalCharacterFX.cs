/*
 * Fades a character in and out by driving its pixelizer effect, fade-out particles and, when it
 * has one, a shadow projector together. Awake builds the pixelizer effect for this object, creates
 * the particle effect under the character's parent from its skinned mesh renderers, and finds the
 * character model. The shadow effect is made lazily on the first fade or hide, once the model
 * exposes a shadow projector; until then it is skipped. Only fading out drives the particles.
 */
using System.Linq;
using UnityEngine;

public class UniversalCharacterFX : MonoBehaviour, IProPixelizerModel
{
    [SerializeField] private GameObject character;
    [SerializeField] private FadeOutParticles fadeOutParticlesPrefab;
    private CharacterFadeOutParticlesFX fadeOutParticlesFX;

    private CharacterModel characterModel;
    private CharacterShadowFX characterShadowFX;
    
    public ProPixelizerFX ProPixelizerFX { get; private set; }

    private void Awake()
    {
        ProPixelizerFX = new ProPixelizerFX(gameObject);
        fadeOutParticlesFX = CharacterFadeOutParticlesFX.Create(character.transform.parent, fadeOutParticlesPrefab, ProPixelizerFX.SkinnedMeshRenderers.ToArray());
        characterModel = GetComponentInChildren<CharacterModel>();
    }

    public void FadeOut(float duration)
    {
        ProPixelizerFX.FadeOut(duration);
        fadeOutParticlesFX.FadeOut(duration);
        TryCreateShadowFX();
        characterShadowFX?.FadeOut(duration);
    }

    public void FadeIn(float duration)
    {
        ProPixelizerFX.FadeIn(duration);
        TryCreateShadowFX();
        characterShadowFX?.FadeIn(duration);
    }

    public void HideInstant()
    {
        ProPixelizerFX.MakeInvisible();
        TryCreateShadowFX();
        characterShadowFX?.HideInstant();
    }

    void TryCreateShadowFX()
    {
        // Retried on each call, so a projector that appears later is still picked up.
        if (characterShadowFX == null && characterModel.ShadowProjector != null)
        {
            characterShadowFX = new CharacterShadowFX(characterModel.ShadowProjector);
        }
    }
}
