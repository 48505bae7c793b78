/*
 * Draws the player's health as a row of pooled segment images, one per point of max health. When
 * health drops, it plays a fade-and-grow copy of each lost segment and shakes the content
 * sideways. SetPlayerBehaviour is the entry point: it rebuilds and paints the segments, then
 * subscribes PrepareSegments and UpdateHealthValue to the source's max-health and health events.
 * segmentsFilled keeps the last painted state so each update can spot segments that just emptied.
 */
using DG.Tweening;
using System;
using System.Linq;
using MibeNo.Utility;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;

public class PlayerHealthUI : MonoBehaviour
{
    [SerializeField] PlayerBehaviour playerBehaviour;
    /// <summary>
    /// UpdateHealthValue reads Instances[i] for every i below MaxHealth, so the pool must hold at
    /// least that many instances.
    /// </summary>
    [SerializeField] FieldPool<RectTransform> segmentsPool;
    [SerializeField] RectTransform content;
    [SerializeField] float duration = 0.2f;
    [SerializeField] int vibrato = 20;
    [SerializeField] float strength = 10f;
    [SerializeField] float randomness;

    RectTransform rectTransform;
    /// <summary>
    /// Resting position of content, captured in Awake and put back after every shake.
    /// </summary>
    Vector2 originalPos;
    bool[] segmentsFilled;
    Color ActiveSegmentColor { get; } = Color.red;
    Color InactiveSegmentColor { get; } = Color.clear;

    TweenTracker tweenTracker = new TweenTracker();

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        originalPos = content.anchoredPosition;
    }

    void Start()
    {
        if (playerBehaviour != null)
        {
            SetPlayerBehaviour(playerBehaviour);
        }
    }

    void OnDestroy()
    {
        tweenTracker.KillTrackedTweens(false);

        if (playerBehaviour != null)
        {
            playerBehaviour.RemoveOnHealthChangeListener(UpdateHealthValue);
            playerBehaviour.RemoveMaxOnHealthChangeListener(PrepareSegments);
        }
    }

    public void SetPlayerBehaviour(PlayerBehaviour playerBehaviour)
    {
        // Handlers come off the previous source first, so a replaced source stops driving this UI.
        if (this.playerBehaviour != null)
        {
            this.playerBehaviour.RemoveOnHealthChangeListener(UpdateHealthValue);
            this.playerBehaviour.RemoveMaxOnHealthChangeListener(PrepareSegments);
        }

        this.playerBehaviour = playerBehaviour;

        // PrepareSegments must come first: UpdateHealthValue sizes its loop from segmentsFilled
        // and indexes the pool.
        PrepareSegments();
        UpdateHealthValue();

        playerBehaviour.AddOnHealthChangeListener(UpdateHealthValue);
        playerBehaviour.AddOnMaxHealthChangeListener(PrepareSegments);
    }

    void PrepareSegments()
    {
        segmentsPool.PrepareInstances(playerBehaviour.MaxHealth);

        for (int i = 0; i < segmentsPool.Instances.Count; i++)
        {
            // Odd-indexed segments are flipped vertically, so with four segments the y scales are
            // 1, -1, 1, -1.
            segmentsPool.Instances[i].transform.localScale = new Vector3(1, i % 2 == 0 ? 1 : -1, 1);
        }

        // Every segment starts marked filled, so the next update treats any segment above current
        // health as just lost. For example, MaxHealth 5 and CurrentHealth 3 animates indices 3 and
        // 4 and shakes once.
        segmentsFilled = Enumerable.Repeat(true, playerBehaviour.MaxHealth).ToArray();
    }

    void UpdateHealthValue()
    {
        var changedFilledStatus = false;
        for (int i = 0; i < segmentsFilled.Length; i++)
        {
            // A segment is filled when its one-based position is within current health: with
            // CurrentHealth 3, indices 0 to 2 are red and the rest clear.
            var isFilled = i + 1 <= playerBehaviour.CurrentHealth;
            segmentsPool.Instances[i].GetComponent<Image>().color = isFilled ? ActiveSegmentColor : InactiveSegmentColor;

            // Only a filled-to-empty change animates; regaining health just recolours.
            if (segmentsFilled[i] && !isFilled)
            {
                ShowSegmentLostAnimation(i);
                changedFilledStatus = true;
            }

            segmentsFilled[i] = isFilled;
        }

        // One shake per update, however many segments were lost.
        if (changedFilledStatus)
        {
            Shake();
        }
    }

    void ShowSegmentLostAnimation(int segmentIndex)
    {
        var segmentRect = segmentsPool.Instances[segmentIndex];

        // The animation runs on a clone so the real segment can go clear at once. ignoreLayout
        // keeps the parent layout from moving the clone, and its position and size are copied from
        // the original.
        var animatedSegment = Instantiate(segmentRect, segmentRect.parent);
        animatedSegment.position = segmentRect.position;
        animatedSegment.sizeDelta = segmentRect.sizeDelta;
        animatedSegment.AddComponent<LayoutElement>().ignoreLayout = true;

        var animatedSegmentImage = animatedSegment.GetComponent<Image>();
        animatedSegmentImage.color = Color.white;

        animatedSegmentImage.DOColor(new Color(1, 1, 1, 0), 0.5f)
            .SetEase(Ease.OutQuad);

        animatedSegmentImage.transform.DOScale(2, 0.5f)
        .SetEase(Ease.InQuad);

        // After the same 0.5 s the clone's tweens are killed and it is destroyed. Only this call
        // is registered, so OnDestroy can kill it if the UI is destroyed first.
        var tween3 = DOVirtual.DelayedCall(0.5f, () =>
        {
            animatedSegmentImage.DOKill();
            animatedSegmentImage.transform.DOKill();
            Destroy(animatedSegmentImage.gameObject);
        });

        tweenTracker.Register(tween3);
    }

    void Shake()
    {
        // Shakes along x only, unsnapped and fading out; on completion content returns to
        // originalPos, so overlapping shakes don't leave it offset.
        content.DOShakeAnchorPos(duration, Vector2.right * strength, vibrato, randomness, false, true)
            .OnComplete(() =>
            {
                content.anchoredPosition = originalPos;
            });
    }

    [Button("Trigger", EButtonEnableMode.Playmode)]
    void Trigger_debug()
    {
        ShowSegmentLostAnimation(0);
        Shake();
    }

    /// <summary>
    /// Adapts any health source through six delegates; MaxHealth and CurrentHealth call their
    /// getters on every read rather than caching.
    /// </summary>
    public class PlayerBehaviour
    {
        readonly Func<int> getMaxHealth;
        readonly Func<int> getCurrentHealth;
        readonly Action<Action> addOnHealthChangeListener;
        readonly Action<Action> removeOnHealthChangeListener;
        readonly Action<Action> addOnMaxHealthChangeListener;
        readonly Action<Action> removeOnMaxHealthChangeListener;

        public int MaxHealth => getMaxHealth.Invoke();
        public int CurrentHealth => getCurrentHealth.Invoke();

        public PlayerBehaviour(Func<int> getMaxHealth, Func<int> getCurrentHealth, Action<Action> addOnHealthChangeListener, Action<Action> removeOnHealthChangeListener, Action<Action> addOnMaxHealthChangeListener, Action<Action> removeOnMaxHealthChangeListener)
        {
            this.getMaxHealth = getMaxHealth;
            this.getCurrentHealth = getCurrentHealth;
            this.addOnHealthChangeListener = addOnHealthChangeListener;
            this.removeOnHealthChangeListener = removeOnHealthChangeListener;
            this.addOnMaxHealthChangeListener = addOnMaxHealthChangeListener;
            this.removeOnMaxHealthChangeListener = removeOnMaxHealthChangeListener;
        }

        public void AddOnHealthChangeListener(Action action)
        {
            addOnHealthChangeListener(action);
        }

        public void RemoveOnHealthChangeListener(Action action)
        {
            removeOnHealthChangeListener(action);
        }

        public void AddOnMaxHealthChangeListener(Action action)
        {
            // Max-health delegates are invoked null-conditionally, so a source may pass null for
            // them; the health-change delegates are called directly and must be supplied.
            addOnMaxHealthChangeListener?.Invoke(action);
        }

        public void RemoveMaxOnHealthChangeListener(Action action)
        {
            removeOnMaxHealthChangeListener?.Invoke(action);
        }
    }
}
