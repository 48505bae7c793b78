/*
 * Runs a three-stage sparring tutorial driven by TimeWindowManager window results. The stages are
 * consecutive light attacks that hit the partner, then consecutive correct blocks, then
 * alternating attack and block pairs. It starts once when a Player-tagged collider enters the
 * trigger. Each stage counts progress toward its requirement and resets on a miss. It tells
 * SparringPartnerController when to attack or respond, and raises onChanged for both progress and
 * resets so the UI can redraw.
 */
using System;
using System.Linq;
using UnityEngine;
using MibeNo.CharacterActionsSystem;

[RequireComponent(typeof(Collider))]
public class Sparring : MonoBehaviour
{
    public event Action onStarted;
    public event Action onChanged;

    public bool Started => activated;

    public int RequiredLightAttacks => 3;
    public int LightAttacksLeft { get; private set; }
    public int LightAttacksInARow => RequiredLightAttacks - LightAttacksLeft;

    public int RequiredBlocks => 3;
    public int BlocksLeft { get; private set; }
    public int BlocksInARow => RequiredBlocks - BlocksLeft;

    public int RequiredCombinations => 3;
    /// <summary>
    /// Each combination is two steps, so a counter of 5 means 2 complete pairs.
    /// </summary>
    public int CombinationsInARow => combinationsCounter / 2;

    /// <summary>
    /// Starts at the enum's default value.
    /// </summary>
    private SparringPhase SparringPhase { get; set; }

    [SerializeField] private CombatManager combatManager;
    [SerializeField] private TimeWindowManager timeWindowManager;
    [SerializeField] private AttackActionCtr lightAttackActionCtr;
    [SerializeField] private SparringPartnerController sparringPartner;

    private bool activated;

    private int combinationsCounter;

    private void Awake()
    {
        LightAttacksLeft = RequiredLightAttacks;
        BlocksLeft = RequiredBlocks;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (activated)
        {
            return;
        }

        if (!other.CompareTag("Player"))
        {
            return;
        }

        Activate();
    }

    private void Activate()
    {
        if (activated)
        {
            return;
        }

        activated = true;
        onStarted?.Invoke();

        // Subscribed only here, and Activate guards against running twice, so the handler is added
        // once.
        timeWindowManager.OnWindowClosedWArgs += OnWindowClosed;
    }

    private void OnWindowClosed(TimeWindowManager.WindowResult result)
    {
        if (SparringPhase == SparringPhase.Attacks)
        {
            // Any window whose action is not the light attack restarts the count. A light attack
            // that misses the partner leaves the count as it is.
            if (LightAttacksLeft > 0 && (result.Action == null || result.Action != lightAttackActionCtr.Result))
            {
                LightAttacksLeft = RequiredLightAttacks;
                onChanged?.Invoke();
            }
            else if (LightAttacksLeft > 0 && result.PlayerAttackResult.TargetHits.Any(x => x.Entity == sparringPartner.GetComponent<Entity>()))
            {
                LightAttacksLeft--;

                if (LightAttacksLeft == 0)
                {
                    // The Blocks stage needs the partner to attack.
                    SparringPhase = SparringPhase.Blocks;
                    sparringPartner.StartAttacking();
                }

                onChanged?.Invoke();
            }
        }
        else if (SparringPhase == SparringPhase.Blocks)
        {
            // A block counts only when the player gave a response and some enemy attack hit was
            // marked as correctly responded to.
            bool blocked = result.AttackResponse != null && result.EnemyAttackResults.Any(x => (x.TargetHits.Any(y => y.CorrectResponse)));

            if (BlocksLeft > 0 && !blocked)
            {
                BlocksLeft = RequiredBlocks;
                onChanged?.Invoke();
            }
            else if (BlocksLeft > 0 && blocked)
            {
                BlocksLeft--;

                if (BlocksLeft == 0)
                {
                    SparringPhase = SparringPhase.CombineAttackBlock;
                    sparringPartner.StopAttacking();
                    sparringPartner.StartResponding();
                }

                onChanged?.Invoke();
            }
        }
        else if (SparringPhase == SparringPhase.CombineAttackBlock)
        {
            // The final stage is done at 6 steps; later windows are ignored.
            if (combinationsCounter >= RequiredCombinations * 2)
            {
                return;
            }

            // Even counter values wait for the player's hit on the partner, and odd values wait
            // for a correct block; any failure resets the whole chain to 0.
            if (combinationsCounter % 2 == 0)
            {
                if (result.PlayerAttackResult != null && result.PlayerAttackResult.TargetHits.Any(x => x.Entity == sparringPartner.GetComponent<Entity>()))
                {
                    combinationsCounter++;
                }
                else
                {
                    combinationsCounter = 0;
                }

                onChanged?.Invoke();
            }
            else
            {
                bool blocked = result.EnemyAttackResults.Any(x => (x.TargetHits.Any(y => y.CorrectResponse)));

                if (blocked)
                {
                    combinationsCounter++;
                }
                else
                {
                    combinationsCounter = 0;
                }

                onChanged?.Invoke();
            }
        }
    }
}
