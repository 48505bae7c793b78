/*
 * Debug screen, registered with DebugUIManager, that offers god mode and infinite-flow toggles and
 * an action that unlocks all powers. The toggle listeners write straight to GlobalSettings or the
 * player's Flow. Show copies the current values back into the toggles without notifying, so
 * opening the screen does not re-run the listeners.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameplayBasicDebug : MonoBehaviour, DebugUIManager.IScreen {
	[SerializeField] GameObject content;
	[SerializeField] Toggle godModeToggle;
	[SerializeField] Toggle infiniteFlowToggle;

	object hudHideRequestSource = new object();
	object allUIHideRequestSource = new object();
	private InputMaster inputMaster;
	private LevelsManager levelsManager;
	private LevelsPlayer levelsPlayer;

	private void OnEnable() {
		inputMaster.Enable();
	}

	private void OnDisable() {
		inputMaster.Disable();
	}

	private void Awake() {
		// Awake runs before OnEnable, so inputMaster exists by the time OnEnable enables it.
		inputMaster = new InputMaster();
	}

	// Start is called before the first frame update
	void Start() {
		Hide();
		// The null-conditional call lets the screen start even when no DebugUIManager instance
		// exists.
		DebugUIManager.GetInstance()?.RegisterScreen(this, DebugUIManager.InteractiveDebugGroup);

		godModeToggle.onValueChanged.AddListener((newValue) => {
			GlobalSettings.GodMode = newValue;
			// The new god-mode value takes effect only once GameplayManager reapplies its
			// settings.
			GameplayManager.GetInstance().ApplyGameplaySettings();
		});
		infiniteFlowToggle.onValueChanged.AddListener((newValue) => {
			GameplayManager.GetInstance().Player.Flow.ToggleInfinite(newValue);
		});
	}

	private void OnDestroy() {
		DebugUIManager.GetInstance()?.UnregisterScreen(this);
	}

	public bool CanShow() {
		// The screen is offered only when a GameplayManager is in the scene, which Show and
		// UnlockAllPowers depend on.
		return FindObjectOfType<GameplayManager>() != null;
	}

	public void Show() {
		content.gameObject.SetActive(true);

		godModeToggle.SetIsOnWithoutNotify(GlobalSettings.GodMode);
		infiniteFlowToggle.SetIsOnWithoutNotify(GameplayManager.GetInstance().Player.Flow.Infinite);
	}

	public void Hide() {
		content.gameObject.SetActive(false);
	}

	public void UnlockAllPowers() {
		var player = GameplayManager.GetInstance().Player;
		player.KickPower.Enable();
		player.ShootPower.Enable();
		player.ThrowPower.Enable();
	}
}
