/*
 * Mutable state for one playthrough: a started flag, the difficulty and the selected keychains.
 * Only replacing the keychain selection raises a change event.
 */
using System;

public class PlaythroughData {
	public bool Started { get; private set; }
	public DifficultyLevel DifficultyLevel { get; private set; }
	public event Action OnSelectedKeychainsChanged;
	public Keychain[] SelectedKeychains { get; private set; }

	public PlaythroughData(bool started, DifficultyLevel difficultyLevel, Keychain[] selectedKeychains) {
		Started = started;
		DifficultyLevel = difficultyLevel;
		SelectedKeychains = selectedKeychains;
	}

	public void SetDifficultyLevel(DifficultyLevel difficultyLevel) {
		DifficultyLevel = difficultyLevel;
	}

	public void MarkStarted() {
		Started = true;
	}
	
	public void SetSelectedKeychains(Keychain[] keychains) {
		SelectedKeychains = keychains;
		// The event fires after the array is assigned, so handlers see the new selection. Editing
		// the array in place raises nothing.
		OnSelectedKeychainsChanged?.Invoke();
	}
}
