/*
 * Flashes a damage image whenever the player's entity reports damage. Each hit sets the image to a
 * brightened, randomly dimmed copy of its color at unit scale, then tweens alpha to zero and scale
 * to endScale over fadeOutDuration. It also randomizes flip and pixel density, and raises a camera
 * shake in a random direction. Init subscribes to the damage event and OnDestroy unsubscribes.
 */
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI.Extensions;
using MibeNo.MovementSystems;

public class DamageOverlay : MonoBehaviour
{
    [SerializeField] private UnityEngine.UI.Image image;
    [SerializeField] private UIFlippable flippable;

    [SerializeField] private Utility.Events.Vector2Event cameraShakeEvent;

    [SerializeField, Space] private float fadeOutDuration = 0.2f;
    [SerializeField] private float endScale = 1.1f;
    [SerializeField] private Ease fadeEase = Ease.OutCubic;
    [SerializeField] private Ease scaleEase = Ease.Linear;

    private Player player;
    private Color originalColor;
    
    private void Awake()
    {
        originalColor = image.color;
        // Starts fully transparent but keeps the color channels for later flashes.
        image.color = originalColor * new Color(1, 1, 1, 0);
    }
    
    public void Init(Player player)
    {
        this.player = player;
        // Removing before adding keeps a single subscription even when Init is called more than
        // once.
        player.Entity.OnDamageTaken -= OnDamageTaken;
        player.Entity.OnDamageTaken += OnDamageTaken;
    }
    
    private void OnDestroy()
    {
        if (player != null)
            player.Entity.OnDamageTaken -= OnDamageTaken;
    }

    private void OnDamageTaken(int damage)
    {
        // Color times float scales alpha as well. With FlashingIntensity 0.1 the floor of 0.4
        // applies, so an opaque image flashes at alpha 0.4, then times 0.85 to 1.
        var flashColor = originalColor * Mathf.Max(GlobalSettings.FlashingIntensity, 0.4f);
        image.color = flashColor * Random.Range(0.85f, 1f);
        image.transform.localScale = Vector3.one;

        // Killing running tweens lets a new hit restart the fade and scale from the fresh values.
        image.DOKill();
        image.DOColor(new Color(flashColor.r, flashColor.g, flashColor.b, 0), fadeOutDuration).SetEase(fadeEase);
        image.transform.DOKill();
        image.transform.DOScale(endScale, fadeOutDuration).SetEase(scaleEase);
        
        image.pixelsPerUnitMultiplier = Random.Range(1.9f, 2.5f);

        flippable.horizontal = Random.value >= 0.5f;
        flippable.vertical = Random.value >= 0.5f;

        // The shake vector always has length 0.07.
        cameraShakeEvent.RaiseEvent(Random.insideUnitCircle.normalized * 0.07f);
    }

    [Button("Trigger", enabledMode: EButtonEnableMode.Playmode)]
    private void Trigger_debug()
    {
        OnDamageTaken(1);
    }
}
