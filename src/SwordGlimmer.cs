using UnityEngine;

/// <summary>
/// A glint that runs along the sword's blade, from the hilt to the tip: the star sprite grows in,
/// spins while it travels and shrinks away at the tip, then hides until the next Play.
/// </summary>
public class SwordGlimmer : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer glimmerSprite;
    [SerializeField]
    private Transform bladeHilt;
    [SerializeField]
    private Transform bladeTip;
    [SerializeField]
    private float duration = 0.4f;
    [SerializeField]
    private float maxScale = 1f;
    [SerializeField]
    private float spinSpeed = 540f;

    private float elapsed;
    private bool playing;

    private void Awake()
    {
        glimmerSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// Playing again while a glint runs restarts it from the hilt.
    /// </summary>
    public void Play()
    {
        elapsed = 0f;
        playing = true;
        glimmerSprite.gameObject.SetActive(true);
        Apply(0f);
    }

    private void Update()
    {
        if (!playing)
        {
            return;
        }

        elapsed += Time.deltaTime;
        float progress = Mathf.Clamp01(elapsed / duration);
        Apply(progress);

        if (progress >= 1f)
        {
            playing = false;
            glimmerSprite.gameObject.SetActive(false);
        }
    }

    private void Apply(float progress)
    {
        Transform glimmerTransform = glimmerSprite.transform;
        glimmerTransform.position = Vector3.Lerp(bladeHilt.position, bladeTip.position, progress);
        // The size follows a half sine: zero at both ends, full halfway along the blade.
        glimmerTransform.localScale = Vector3.one * (maxScale * Mathf.Sin(progress * Mathf.PI));
        glimmerTransform.localRotation = Quaternion.Euler(0f, 0f, spinSpeed * elapsed);

        Color color = glimmerSprite.color;
        color.a = 1f - progress * progress;
        glimmerSprite.color = color;
    }
}
