/*
 * Mixes any number of timed vibrations into one pair of gamepad motor speeds. Pulse and Rumble add
 * a Vibration stamped with Time.time to a set and apply it at once. Each frame, UpdateMotorSpeeds
 * drops expired entries, sums every remaining curve at its elapsed time and sends the totals to
 * the current Unity gamepad. When Steam is initialized, the totals also go to the first connected
 * Steam Input controller. Pause holds output at zero until Unpause; Clear and OnDestroy also zero
 * the motors.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.InputSystem;

public class GamepadVibrationsController : Singleton<GamepadVibrationsController> {
	/// <summary>
	/// The returned handle lets a caller end a vibration early with Stop. Handles are compared by
	/// reference in the set.
	/// </summary>
	public class Vibration {
		public float StartTime { get; }
		public float Duration { get; }
		public AnimationCurve LowFrequencyCurve { get; }
		public AnimationCurve HighFrequencyCurve { get; }
		
		public void Stop() {
			GetInstance().StopVibration(this);
		}
		
		public Vibration(float startTime, float duration, AnimationCurve lowFrequencyCurve, AnimationCurve highFrequencyCurve) {
			StartTime = startTime;
			Duration = duration;
			LowFrequencyCurve = lowFrequencyCurve;
			HighFrequencyCurve = highFrequencyCurve;
		}
	}
	[System.Serializable]
	public class PulseInfo {
		[field: SerializeField, Range(0, 1)] public float LowFrequency { get; private set; }
		[field: SerializeField, Range(0, 1)] public float HighFrequency { get; private set; }
		/// <summary>
		/// The Range attribute limits inspector durations to at most one second.
		/// </summary>
		[field: SerializeField, Range(0, 1)] public float Duration { get; private set; }
		
		public PulseInfo() { }
		
		public PulseInfo(float lowFrequency, float highFrequency, float duration) {
			LowFrequency = lowFrequency;
			HighFrequency = highFrequency;
			Duration = duration;
		}
	}
	
	[SerializeField] PulseInfo testPulseInfo = new PulseInfo(0, 0, 0.2f);
	HashSet<Vibration> vibrations = new HashSet<Vibration>();
	private bool paused;

	public float CurrentLowFrequencyIntensity { get; private set; }
	public float CurrentHighFrequencyIntensity { get; private set; }
	
	public float MaxRegisteredLowFrequencyIntensity { get; private set; }
	public float MaxRegisteredHighFrequencyIntensity { get; private set; }

	private void Update() {
		UpdateMotorSpeeds();
	}

	private void OnDestroy() {
		SetMotorSpeeds(0, 0);
	}

	[NaughtyAttributes.Button(null, NaughtyAttributes.EButtonEnableMode.Playmode)]
	void TestPulse() {
		Pulse(testPulseInfo);
	}
	
	public Vibration Pulse(float lowFrequency, float highFrequency, float duration) {
		// A curve whose keys are all at time 0 returns the same value at every later time, so the
		// pulse stays flat until it expires.
		var vibration = new Vibration(Time.time, duration, AnimationCurve.Constant(0, 0, lowFrequency), AnimationCurve.Constant(0, 0, highFrequency));
		
		vibrations.Add(vibration);

		// Updating right away starts the vibration this frame instead of at the next Update.
		UpdateMotorSpeeds();

		return vibration;
	}

	public Vibration Pulse(PulseInfo pulseInfo) {
		return Pulse(pulseInfo.LowFrequency, pulseInfo.HighFrequency, pulseInfo.Duration);
	}

	public Vibration Rumble(AnimationCurve lowFrequencyCurve, AnimationCurve highFrequencyCurve, float duration) {
		var vibration = new Vibration(Time.time, duration, lowFrequencyCurve, highFrequencyCurve);
		
		vibrations.Add(vibration);

		UpdateMotorSpeeds();

		return vibration;
	}

	public void StopVibration(Vibration vibration) {
		vibrations.Remove(vibration);
		UpdateMotorSpeeds();
	}

	public void Pause() {
		if (paused) {
			return;
		}
		
		paused = true;

		SetMotorSpeeds(0, 0);
	}

	public void Unpause() {
		if (!paused) {
			return;
		}
		
		// Speeds are not restored here; the next Update recomputes them. Vibrations keep aging
		// while paused, so any that expired during the pause are dropped.
		paused = false;
	}
	
	public void Clear() {
		vibrations.Clear();
		
		SetMotorSpeeds(0, 0);
	}

	void UpdateMotorSpeeds() {
		if (paused) {
			SetMotorSpeeds(0, 0);
			return;
		}
		
		// Expiry uses a strict comparison on scaled Time.time. A 0.2 s vibration started at 1.0
		// still plays at exactly 1.2 and is removed after that.
		vibrations.RemoveWhere(x => Time.time - x.StartTime > x.Duration);

		float lowFrequency = 0, highFrequency = 0;
		
		// Overlapping vibrations add up, so two 0.6 pulses give 1.2. Gamepad.current gets that sum
		// unclamped, and only the Steam path clamps it.
		foreach (var vibration in vibrations) {
			if (vibration.LowFrequencyCurve != null) {
				lowFrequency += vibration.LowFrequencyCurve.Evaluate(Time.time - vibration.StartTime); 
			}
			if (vibration.HighFrequencyCurve != null) {
				highFrequency += vibration.HighFrequencyCurve.Evaluate(Time.time - vibration.StartTime); 
			}
		}
		
		SetMotorSpeeds(lowFrequency, highFrequency);
	}

	void SetMotorSpeeds(float lowFrequency, float highFrequency) {
		CurrentLowFrequencyIntensity = lowFrequency;
		CurrentHighFrequencyIntensity = highFrequency;
		
		
		// These peaks only grow; nothing here resets them.
		MaxRegisteredLowFrequencyIntensity = Mathf.Max(MaxRegisteredLowFrequencyIntensity, lowFrequency);
		MaxRegisteredHighFrequencyIntensity = Mathf.Max(MaxRegisteredHighFrequencyIntensity, highFrequency);

		if (Gamepad.current != null) {
			Gamepad.current.SetMotorSpeeds(lowFrequency, highFrequency);
		}

		if (SteamManager.Initialized) {
			var activeControllers = InputManager.GetInstance().ActionsHandler.ConnectedControllers;

			if (activeControllers != null && activeControllers.Length > 0) {
				// Each value is clamped to 0..1 and scaled to the full ushort range: 0.5 gives
				// 32767 after truncation, and 1.2 gives 65535.
				SteamInput.TriggerVibration(activeControllers[0], (ushort)(Mathf.Clamp01(lowFrequency) * 65535), (ushort)(Mathf.Clamp01(highFrequency) * 65535));
			}
		}
	}
}
