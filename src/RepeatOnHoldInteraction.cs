using UnityEngine;
using UnityEngine.InputSystem;

// This interaction will call performed repeatedly when the input is held down.
public class RepeatOnHoldInteraction : IInputInteraction
{
	/// <summary>
	/// Seconds held after the first performance before repeating starts.
	/// </summary>
	public float holdDuration = 0.5f;
	/// <summary>
	/// Seconds between repeats once the hold has passed.
	/// </summary>
	public float repeatPeriod = 0.1f;

	/// <summary>
	/// Registration happens in the static constructor. The empty Initialize method below only
	/// exists so that Unity touches the type before scene load, which runs this constructor.
	/// </summary>
	static RepeatOnHoldInteraction()
	{
		InputSystem.RegisterInteraction<RepeatOnHoldInteraction>();
	}

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	public static void Initialize()
	{
	}

	/// <summary>
	/// Performs once on press, then again after holdDuration, then every repeatPeriod until
	/// release. With the defaults, a press held for 1 s performs at 0, 0.5, 0.6 … 1.0 s.
	/// </summary>
	public void Process(ref InputInteractionContext context)
	{
		switch (context.phase)
		{
			case InputActionPhase.Disabled:
				context.Waiting();
				break;

			case InputActionPhase.Waiting:
				// A button was pressed: perform once, then wait for the hold.
				if (context.ReadValue<float>() == 1)
				{
					context.Started();
					// PerformedAndStayStarted keeps the phase Started, so a timeout comes back
					// into the Started case below.
					context.PerformedAndStayStarted();
					context.SetTimeout(holdDuration);
				}
				break;

			case InputActionPhase.Started:
				// Button was released.
				if (context.ReadValue<float>() != 1)
					context.Canceled();
				// Button was held until the first performance, repeat it.
				else
				{
					context.PerformedAndStayStarted();
					// Each repeat resets the timeout, so repeating runs at repeatPeriod for as
					// long as the value stays at 1.
					context.SetTimeout(repeatPeriod);
				}
				break;

			case InputActionPhase.Performed:
				context.Waiting();
				break;

			case InputActionPhase.Canceled:
				context.Waiting();
				break;
		}
	}

	// This one doesn't have any state that needs to be reset so we leave
	// it empty.
	public void Reset()
	{
	}
}
