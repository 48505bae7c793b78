/*
 * Plays a song clip in a loop and shows its progress over a waveform drawn from the clip's
 * samples. The mouse or a secondary analog stick can scrub the playhead, and an outline flashes
 * and fades on each beat. StartSong must run first: it stores the clip, tempo and offset, draws
 * the waveform and starts playback. Update keeps the indicator in step with songDspStartTime, the
 * DSP time that clip position zero maps to, and PlayCurrentClip resets that value on each seek.
 * LateUpdate reads it, along with BeatOffset and the visual latency setting, to time the flash.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using MibeNo.Utility;
using UnityEngine.EventSystems;
using System.Diagnostics;

namespace ValvaZa.CustomSongs
{
    public class SongVisualizer : MonoBehaviour, IPointerDownHandler
    {
		[SerializeField] private AudioSource audioSource;
		[SerializeField] private Image flashOutline;
		
		[SerializeField] private Image waveformImage;
		[SerializeField] private RectTransform timeIndicator;
		
		private AudioClip audioClip;
		private float bpm;
		private float normalizedBeatOffset;
		private RectTransform rectTransform;
		private Camera uiCamera;
		private bool mouseDown;
		private bool controlledByAnalog;
		/// <summary>
		/// DSP time at which clip position zero would play; elapsed song time is the current DSP
		/// time minus this.
		/// </summary>
		private double songDspStartTime;
		private int lastUpdateBeat;

		public double SongDspStartTime => songDspStartTime;

		public float BPM => bpm;
		public bool SongActive => audioSource.isPlaying;

		/// <summary>
		/// Seconds per beat, e.g. 60 / 120 bpm = 0.5 s.
		/// </summary>
		private float BeatDuration => 60f / bpm;
		/// <summary>
		/// Offset in seconds; a normalized offset of 0.5 at 120 bpm gives 0.25 s.
		/// </summary>
		public float BeatOffset => normalizedBeatOffset * BeatDuration;

		private void Awake()
		{
			rectTransform = (RectTransform)transform;
			// With a zero pivot, local x starts at 0 on the left edge, which
			// MoveTimeIndicatorBasedOnMouse maps to progress 0.
			rectTransform.pivot = new Vector2(0, 0); // waveform start is 0
			// First throws if no camera has this name.
			uiCamera = Camera.allCameras.First(x => x.name == "UICamera");
		}

		public void Update()
		{
            double currentDSPTime = SmoothDSP.CalculateCurrentDSPTime();

			// Restarts from the beginning whenever a clip is set but not playing, so a finished
			// song loops; Stop clears the clip to end this.
			if (audioSource.clip != null && !audioSource.isPlaying)
            {
                PlayCurrentClip(0);
            }

			if (audioSource.clip == null)
				return;
			    
			bool controlledByInput = false;

			if (Mouse.current != null)
            {
				// Releasing the button seeks playback to where the indicator was dragged.
				if (mouseDown && Mouse.current.leftButton.wasReleasedThisFrame)
				{
					mouseDown = false;
					SetPlayback(timeIndicator.anchorMin.x);
				}

				if (mouseDown)
                {
					controlledByInput = true;
					timeIndicator.transform.localScale = Vector3.one * 1.2f;
					MoveTimeIndicatorBasedOnMouse(Mouse.current);
					audioSource.Stop();
				}
			}

			float analog = Singleton<InputManager>.GetInstance().ActionsHandler.UI_SecondaryDirection.Value.x;
			
			// A 0.25 dead zone; because anchors are normalized, full deflection moves the
			// indicator across the whole waveform in one second.
			if (Mathf.Abs(analog) > 0.25f)
			{
				controlledByInput = true;
				controlledByAnalog = true;

				timeIndicator.transform.localScale = Vector3.one * 1.2f;
				SetTimeIndicator(timeIndicator.anchorMin.x + analog * Time.deltaTime);
				audioSource.Stop();
			}
			else if (controlledByAnalog)
            {
                // The stick has just returned to rest after scrubbing, so playback resumes once at
                // the new position.
                controlledByAnalog = false;
                SetPlayback(timeIndicator.anchorMin.x);
            }

			if (!controlledByInput)
			{
				// Normal playback: progress is elapsed DSP time over clip length, clamped in
				// SetTimeIndicator.
				SetTimeIndicator((float)(currentDSPTime - songDspStartTime) / audioClip.length);
				timeIndicator.transform.localScale = Vector3.one;
			}
		}
		
		private void LateUpdate()
		{
			// Time since the last beat as a fraction of a beat; at 120 bpm with no offsets and 1.1
			// s elapsed, Repeat gives 0.1 s, so 0.2 and intensity 0.8, peaking on each beat and
			// fading linearly.
			float normalizedCooldown = Mathf.Repeat((float)((SmoothDSP.CalculateCurrentDSPTime() - BeatOffset ) 
			- GameManager.Instance.RhythmContext.LatencySettings.VisualOffsetRelativeToTimedEvents - songDspStartTime), BeatDuration) / BeatDuration;
			float flashIntensity = 1f - normalizedCooldown;
			flashOutline.color = flashOutline.color.WithA(flashIntensity);
		}

		public void StartSong(AudioClip audioClip, float bpm, float normalizedBeatOffset)
		{
			this.audioClip = audioClip;
			this.bpm = bpm;
			this.normalizedBeatOffset = normalizedBeatOffset;
			lastUpdateBeat = -1;

			GenerateWaveform(audioClip);
			SetPlayback(0);
		}

		private void PlayCurrentClip(float time)
		{
			double currentDSPTime = SmoothDSP.CalculateCurrentDSPTime();
			// Lead time for scheduling, growing with clip length: a 180 s clip gives 0.25 + 0.3 =
			// 0.55 s.
			float timeCompensation = 0.25f + audioClip.length / 60f * 0.1f;
			audioSource.Stop();
			audioSource.clip = audioClip;
			// Audio begins at time plus compensation exactly compensation seconds from now, so its
			// position matches songDspStartTime; if that passes the clip end nothing plays and
			// Update restarts from zero next frame.
			if (time + timeCompensation <= audioClip.length)
			{
				audioSource.time = time + timeCompensation;
				audioSource.PlayScheduled(currentDSPTime + timeCompensation);
			}

			// Set even when nothing was scheduled, so the indicator still advances from time.
			songDspStartTime = currentDSPTime - time;
		}

		public void Stop()
		{
			audioSource.Stop();
			// A null clip makes Update return early, which also stops its auto-restart.
			audioSource.clip = null;
		}

		public void SetBpm(float bpm)
		{
            lastUpdateBeat = -1;
            this.bpm = bpm;
		}

		public void SetNormalizedBeatOffset(float normalizedBeatOffset)
		{
            lastUpdateBeat = -1;
            this.normalizedBeatOffset = normalizedBeatOffset;
		}

		private void GenerateWaveform(AudioClip audioClip)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();

            // 300 columns, each a vertical bar up to 20 pixels tall.
            int width = 300;
			int height = 20;

            Texture2D texture = new Texture2D(width, height, TextureFormat.Alpha8, false);
            texture.filterMode = FilterMode.Point;

            Color[] whiteColors = new Color[height];
            Color[] clearColors = new Color[height];

            Array.Fill(whiteColors, Color.white);
            Array.Fill(clearColors, Color.clear);

            float[] maxValues = new float[width];

			float actualMin = float.MaxValue;
			float actualMax = float.MinValue;

            for (int i = 0; i < width; i++)
			{
				// Each column reads 500 frames of interleaved samples starting at its share of the
				// clip and keeps the highest value.
				int startSample = Mathf.RoundToInt((float)audioClip.samples * (float)i / width);
				float[] samples = new float[500 * audioClip.channels];
				audioClip.GetData(samples, startSample);
				maxValues[i] = samples.Max();

				if (maxValues[i] < actualMin) actualMin = maxValues[i];
				if (maxValues[i] > actualMax) actualMax = maxValues[i];
			}

            for (int i = 0; i < maxValues.Length; i++)
            {
				// Bar height: a peak of 0.5 fills round(0.5 * 20) = 10 pixels from the bottom,
				// clamped to 0..19.
				int topPixelIndex = Mathf.Clamp(Mathf.RoundToInt(maxValues[i] * height), 0, height - 1);

                texture.SetPixels(i, 0, 1, topPixelIndex, whiteColors);
                texture.SetPixels(i, topPixelIndex, 1, height - topPixelIndex, clearColors);
            }

            // Apply uploads the pixel changes before the sprite uses the texture.
            texture.Apply();

            waveformImage.sprite = Sprite.Create(texture, new Rect(0, 0, width, height), Vector2.zero);

            UnityEngine.Debug.Log($"Waveform generation total duration: {stopwatch.ElapsedMilliseconds} ms");
        }

		public void MoveTimeIndicatorBasedOnMouse(Mouse mouse)
		{
			bool pointInsideRect = RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, mouse.position.value, uiCamera, out Vector2 point);

			// InverseLerp clamps points left or right of the rect to 0 or 1.
			float progress = Mathf.InverseLerp(0, rectTransform.rect.width, point.x);
			SetTimeIndicator(progress);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			// Update handles the drag from here until the button is released.
			mouseDown = true;
			MoveTimeIndicatorBasedOnMouse(Mouse.current);
		}

		/// <summary>
		/// Needs StartSong to have set the clip; progress is clamped, mapped to seconds and played
		/// from there.
		/// </summary>
		public void SetPlayback(float progress)
		{
			progress = Mathf.Clamp01(progress);
			SetTimeIndicator(progress);
			float time = audioClip.length * progress;
			PlayCurrentClip(time);
		}

		private void SetTimeIndicator(float progress)
		{
			progress = Mathf.Clamp01(progress);
			timeIndicator.SetAnchorsX(progress);
            timeIndicator.SetAnchoredPositionX(0);
        }
	}
}
