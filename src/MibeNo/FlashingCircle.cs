/*
 * Draws a beat-timing indicator on a BeatSystem's beats. On each beat, a circle is cloned from a
 * template and shrinks toward normal size as the next beat's DSP time nears. Update pulses the
 * content when a recorded beat time plus Delay has passed. Tweens run on unscaled time
 * (SetUpdate(true)), so they keep going when Time.timeScale changes.
 */
namespace MibeNo
{
    using DG.Tweening;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;

    public class FlashingCircle : MonoBehaviour
    {
        [SerializeField]
        private Image timingCircleTemplate;

        [SerializeField]
        private BeatSystem beatSystem;

        [SerializeField]
        private RectTransform content;

        [SerializeField]
        private Image flashFill;

        private List<double> beatTimes = new List<double>();

        private Dictionary<Image, double> timingCirclesTargetTimes = new Dictionary<Image, double>();

        public float Delay { get; private set; }

        public bool AutoFlash { get; set; } = true;

        public bool ScalePulse { get; set; } = true;

        private void Awake()
        {
            // Erase the flash.
            flashFill.color = flashFill.color.WithA(0.0f);
            // The template stays hidden and serves only as the source for clones.
            timingCircleTemplate.transform.localScale = Vector3.one;
            timingCircleTemplate.gameObject.SetActive(false);
        }

        public void Init()
        {

        }

        public void Start()
        {
            beatSystem.OnBeat += OnBeat;
        }

        private void OnDestroy()
        {
            beatSystem.OnBeat -= OnBeat;
        }

        public void Clear()
        {
            foreach (Image image in timingCirclesTargetTimes.Keys)
            {
                image.DOKill();
                Destroy(image.gameObject);
            }

            this.timingCirclesTargetTimes.Clear();
        }

        private void Update()
        {
            if (this.beatSystem == null)
            {
                return;
            }

            foreach (var imageTime in timingCirclesTargetTimes)
            {
                // diff is the seconds until the target plus Delay, so the scale is 1 + 4 × diff.
                // For example, 0.25 s left with no delay gives a scale of 2, and the scale reaches
                // 1 at the target time plus Delay.
                float diff = (float)(imageTime.Value - SmoothDSP.ValueOnFrameStart) + Delay;

                imageTime.Key.transform.localScale = Vector3.one * (1 + diff * 4);
            }

            // Every beat time passed this frame is dropped, but only one pulse fires however many
            // passed.
            int beatsExceeded = beatTimes.RemoveAll(x => SmoothDSP.ValueOnFrameStart >= x + Delay);
            if (beatsExceeded > 0)
            {
                Pulse();
            }
        }

        private void OnBeat()
        {
            // The circle aims at the next beat, not the one that just fired.
            double targetTime = this.beatSystem.GetNextBeatDSPTime();
            var diff = (float)(targetTime - SmoothDSP.ValueOnFrameStart);

            beatTimes.Add(targetTime);

            Image timingCircle = Instantiate(this.timingCircleTemplate, this.timingCircleTemplate.transform.parent);

            timingCircle.gameObject.SetActive(true);
            timingCircle.color = timingCircle.color.WithA(0.0f);

            Sequence seq = DOTween.Sequence();
            seq.SetUpdate(true);
            // The fade lasts until the target time without Delay, and then the callback removes
            // and destroys the circle.
            seq.Append(timingCircle.DOFade(1.0f, diff).SetEase(Ease.Linear).SetUpdate(true));
            seq.AppendCallback(() =>
            {
                timingCirclesTargetTimes.Remove(timingCircle);
                Destroy(timingCircle.gameObject);
            });
            // Setting the circle as the target lets Clear's DOKill on the image stop this
            // sequence, so the callback cannot run after Clear has destroyed it.
            seq.SetTarget(timingCircle);

            seq.Play();

            timingCirclesTargetTimes.Add(timingCircle, targetTime);
        }

        public void SetDelay(float offset)
        {
            this.Delay = offset;
        }

        public void SetBeatSystem(BeatSystem beatSystem)
        {
            this.beatSystem = beatSystem;
        }

        private void Pulse()
        {
            if (AutoFlash)
            {
                Flash();
            }

            if (ScalePulse)
            {
                // Any running scale tween is killed first, so back-to-back pulses restart from
                // 1.25 and then ease linearly to 1 over one beat.
                content.DOKill();
                content.localScale = Vector3.one * 1.25f;
                content.DOScale(1, beatSystem.SecondsPerBeat).SetEase(Ease.Linear).SetUpdate(true);
            }
        }

        public void Flash()
        {
            flashFill.DOKill();
            flashFill.color = flashFill.color.WithA(1.0f);
            flashFill.DOFade(0.0f, beatSystem.SecondsPerBeat).SetEase(Ease.OutExpo).SetUpdate(true);
        }
    }
}
