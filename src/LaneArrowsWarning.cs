/*
 * Places pooled decal arrows along a hazard lane and colours and scales them to show a danger
 * level. Awake clones the material, so all arrows share one private copy. Start spreads the arrows
 * along the lane, points them along the active-area direction, hands each the copy, then hides
 * them with level 0. ShowDangerLevel sets the shared colour at once and pops each arrow's scale
 * toward a size per level. FadeOut tweens the copy's alpha to zero over one beat, and tracked
 * scale tweens are killed on destroy.
 */
using UnityEngine;
using DG.Tweening;
using MibeNo.Utility;

public class LaneArrowsWarning : MonoBehaviour
{
    [SerializeField] private int arrowsToUse = 6;
    [SerializeField] private HazardLaneDefinition laneDefinition;
    [SerializeField] private FieldPool<LaneArrow> laneArrowsPool;
    [SerializeField] private Material arrowsMaterial;

    [Header("Colors")]
    [SerializeField] private Color lowDangerColor = Color.yellow;
    [SerializeField] private Color mediumDangerColor = (Color.yellow + Color.red) / 2f;
    [SerializeField] private Color highDangerColor = Color.red;

    private TweenTracker tweenTracker = new TweenTracker();

    private void Awake()
    {
        // Cloning means colour changes reach only this warning's arrows, not other users of the
        // asset material.
        arrowsMaterial = Instantiate(arrowsMaterial);
    }

    private void Start()
    {
        laneArrowsPool.PrepareInstances(arrowsToUse);

        for (int i = 0; i < arrowsToUse; i++)
        {
            LaneArrow arrow = laneArrowsPool.Instances[i];
            // Each arrow sits in the middle of its sixth of the lane: with the default 6 arrows, i
            // = 0 gives t = 0.5/6 ≈ 0.083 and i = 5 gives 5.5/6 ≈ 0.917.
            arrow.transform.position = Vector3.Lerp(laneDefinition.StartPoint, laneDefinition.EndPoint, (i + 0.5f) / 6f);
            arrow.transform.rotation = Quaternion.LookRotation(laneDefinition.ActiveAreaDirection);
            arrow.SetSharedMaterial(arrowsMaterial);
        }

        // Level 0 sets the colour to fully transparent, so the arrows start unseen without being
        // disabled.
        ShowDangerLevel(0);
    }

    private void OnDestroy()
    {
        tweenTracker.KillTrackedTweens(complete: false);
    }

    public void FadeOut()
    {
        // Any running colour tween is killed first so it can't keep writing over the fade.
        arrowsMaterial.DOKill();
        arrowsMaterial.DOColor(arrowsMaterial.color.WithA(0f), GameManager.Instance.RhythmContext.BeatSystem.SecondsPerBeat);
    }

    public void ShowDangerLevel(int dangerLevel)
    {
        // Levels at or below 0 only clear the colour and leave the scale as it was; levels above 3
        // are treated like 3.
        if (dangerLevel <= 0)
            SetArrowsColor(Color.clear);
        else if (dangerLevel == 1)
        {
            SetArrowsColor(lowDangerColor);
            SetArrowsScaleAnimated(0.5f);
        }
        else if (dangerLevel == 2)
        {
            SetArrowsColor(mediumDangerColor);
            SetArrowsScaleAnimated(0.75f);
        }
        else if(dangerLevel >= 3)
        {
            SetArrowsColor(highDangerColor);
            SetArrowsScaleAnimated(1);
        }
    }

    private void SetArrowsColor(Color color)
    {
        // Stops a running fade so it can't overwrite the colour just set.
        arrowsMaterial.DOKill();
        arrowsMaterial.color = color;
    }

    private void SetArrowsScale(float scale)
    {
        foreach (LaneArrow arrow in laneArrowsPool.Instances)
        {
            arrow.transform.localScale = Vector3.one * scale;
        }
    }

    private void SetArrowsScaleAnimated(float targetScale)
    {
        float magicScaleOvershoot = 0.15f;

        foreach (LaneArrow arrow in laneArrowsPool.Instances)
        {
            Transform transform = arrow.transform;
            transform.DOKill();
            // Each arrow jumps 0.15 above its target and eases down over half a second, e.g. level
            // 2 goes from 0.9 to 0.75, giving a small pop.
            transform.localScale = Vector3.one * (targetScale + magicScaleOvershoot);
            
            Tween tween = transform.DOScale(targetScale, 0.5f).SetEase(Ease.OutQuad);
            tweenTracker.Register(tween);
        }
    }
}
