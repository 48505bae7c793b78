using System.Collections.Generic;
using System.Linq;
using MibeNo.Audio;
using MibeNo.Utility;
using UnityEngine;
using Utility.Events;

/// <summary>
/// A gong in the arena that the player can strike with a shot or a thrown object. Ringing it
/// reports the living fight enemies within its reach; the window manager throws them off balance.
/// While enabled it is registered with the fight, so aim assist and target detection can pick it.
/// </summary>
public class Gong : MonoBehaviour
{
    /// <summary>
    /// Reach of the ring on the ground plane, measured from the gong.
    /// </summary>
    [SerializeField] private float stunRadius = 6f;

    [Header("Effects")]
    [SerializeField] private Transform swingingPart;
    [SerializeField] private float swingAngle = 20f;
    [SerializeField] private float swingDuration = 1.5f;
    [SerializeField] private int swingOscillations = 3;
    [SerializeField] private ParticleSystem ringParticlesPrefab;
    [SerializeField] private SoundEffect ringSound;
    [SerializeField] private Vector2Event cameraShakeEvent;

    private CombatManager combatManager;
    private Quaternion swingingPartRestRotation;
    private float swingElapsed = float.PositiveInfinity;

    private void Awake()
    {
        swingingPartRestRotation = swingingPart.localRotation;
    }

    /// <summary>
    /// Registration is skipped with no GameplayManager, as for the other arena objects.
    /// </summary>
    private void OnEnable()
    {
        var gameplayManager = Singleton<GameplayManager>.GetInstance();
        if (gameplayManager != null)
        {
            combatManager = gameplayManager.CombatManager;
            combatManager.RegisterGong(this);
        }
    }

    private void OnDisable()
    {
        if (combatManager != null)
        {
            combatManager.UnregisterGong(this);
        }
    }

    private void Update()
    {
        if (swingElapsed >= swingDuration)
        {
            return;
        }

        swingElapsed += Time.deltaTime;
        float progress = Mathf.Clamp01(swingElapsed / swingDuration);

        // A damped swing: the gong sways around its rest pose, each sway smaller, and comes to
        // rest exactly when the swing ends.
        float damping = (1f - progress) * (1f - progress);
        float angle = swingAngle * damping * Mathf.Sin(progress * swingOscillations * 2f * Mathf.PI);
        swingingPart.localRotation = swingingPartRestRotation * Quaternion.AngleAxis(angle, Vector3.right);
    }

    /// <summary>
    /// Rings the gong and returns the living enemies of the fight within reach. Balance is left to
    /// the caller, so every hit of this window is applied together.
    /// </summary>
    public IReadOnlyList<EnemyController> Ring()
    {
        List<EnemyController> enemiesInReach = new List<EnemyController>();
        if (combatManager != null)
        {
            Vector2 gongPosition = transform.position.TopDown3DTo2D();
            enemiesInReach = combatManager.RegisteredEnemies
                .Where(x => x.Entity.CurrentHealth > 0)
                .Where(x => Vector2.Distance(x.transform.position.TopDown3DTo2D(), gongPosition) <= stunRadius)
                .ToList();
        }

        ringSound.Play();

        ParticleSystem particles = Instantiate(ringParticlesPrefab, transform.position, Quaternion.LookRotation(Vector3.up));
        particles.SetStopAction(ParticleSystemStopAction.Destroy);
        particles.Play();

        cameraShakeEvent.RaiseEvent(Vector2.up * 0.2f);

        swingElapsed = 0f;

        return enemiesInReach;
    }
}
