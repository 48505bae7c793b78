/*
 * Spawns enemies at a point in two stages. First, Spawn places each enemy, turns it toward the
 * player, freezes it, makes it invisible and fades it in over one beat, and shows shrinking
 * progress particles. Spawn also registers a per-enemy completion handler. Second, PerformOnSpawn,
 * subscribed in Start to the time window manager's new-enemies event, runs every pending handler.
 * Each handler removes itself, plays finish particles, and passes the enemy to the caller's
 * configure callback. Initialize lets code set the serialized fields.
 */
using System.Collections.Generic;
using DG.Tweening;
using MibeNo.Audio;
using MibeNo.Utility;
using UnityEngine;
using Utility.Events;
using MibeNo.MovementSystems;

public class SimpleSpawnPoint : SpawnPoint
{
    [SerializeField]
    private Transform point;

    [SerializeField]
    private ParticleSystem spawnProgressParticlesPrefab;

    [SerializeField]
    private ParticleSystem spawnFinishedParticlesPrefab;

    [SerializeField]
    private VoidEvent arenaSpawnEvent;

    /// <summary>
    /// Pending completion handlers, one per enemy from Spawn calls not yet completed.
    /// </summary>
    private System.Action OnSpawnEvent;

    public override Vector3 Position => this.point.position;

    private void Start()
    {
        GameManager.Instance.RhythmContext.TimeWindowManager.OnNewEnemiesEnterCombat += this.PerformOnSpawn;
    }

    private void OnDestroy()
    {
        GameManager.Instance.RhythmContext.TimeWindowManager.OnNewEnemiesEnterCombat -= this.PerformOnSpawn;
    }

    private void PerformOnSpawn()
    {
        // Null when nothing is pending. Handlers unsubscribe during this call, but the delegate
        // being invoked is unchanged, so each pending handler runs exactly once.
        this.OnSpawnEvent?.Invoke();
    }

    public void Initialize(
        Transform point,
        ParticleSystem spawnProgressParticlesPrefab,
        ParticleSystem spawnFinishedParticlesPrefab,
        VoidEvent arenaSpawnEvent)
    {
        this.point = point;
        this.spawnProgressParticlesPrefab = spawnProgressParticlesPrefab;
        this.spawnFinishedParticlesPrefab = spawnFinishedParticlesPrefab;
        this.arenaSpawnEvent = arenaSpawnEvent;
    }

    public override void Spawn(
        IReadOnlyList<EnemyController> enemies,
        System.Action<EnemyController> configureEnemyOnFinish)
    {
        foreach (var enemy in enemies)
        {
            enemy.CharacterMovement.PutAtPosition(this.point.transform.position);

            // Vector from the enemy to the player, found through the combat manager exposed by
            // EnemyExternalDependencies.
            var toPlayer = ((IValueProvider<CombatManager>)enemy.GetComponent<EnemyExternalDependencies>()).GetValue().Player.GetComponent<Player>()
                .CharacterMovement.Position - enemy.CharacterMovement.Position;

            enemy.GetComponent<CharacterDirection>().FaceDirection(toPlayer.normalized, false);
            enemy.DisableMovement();
            enemy.FX.MakeInvisible();
            enemy.FX.FadeIn(GameManager.Instance.RhythmContext.BeatSystem.SecondsPerBeat);

            var progressParticles = Instantiate(
                this.spawnProgressParticlesPrefab,
                enemy.transform.position + Vector3.up,
                Quaternion.identity);

            // The progress particles shrink to zero over half a second. Their object is then
            // destroyed.
            var scaleTween = progressParticles.transform.DOScale(0, 0.5f).SetEase(Ease.InOutSine);

            scaleTween.OnComplete(() =>
            {
                scaleTween.Kill();
                Destroy(progressParticles.gameObject);
            });

            // A named local function, so that it can remove itself with -=. Each one captures its
            // own iteration's enemy.
            void OnSpawnComplete()
            {
                this.OnSpawnEvent -= OnSpawnComplete;

                var finishParticles = Instantiate(
                    this.spawnFinishedParticlesPrefab,
                    enemy.transform.position + Vector3.up * 0.01f,
                    Quaternion.LookRotation(Vector3.up));

                // The finish particles destroy their own object once they stop.
                finishParticles.SetStopAction(ParticleSystemStopAction.Destroy);
                finishParticles.Play();

                configureEnemyOnFinish.Invoke(enemy);
            }

            this.OnSpawnEvent += OnSpawnComplete;
        }
    }
}
