/*
 * Applies a serialized default state to a UI toggle and fires its change event so listeners sync
 * to that state.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugUIToggle : MonoBehaviour {
	[SerializeField] bool toggledByDefault;
	[SerializeField] Toggle toggle;

	public void Configure() {
		toggle.isOn = toggledByDefault;
		// The explicit Invoke makes listeners run even when isOn already had this value.
		toggle.onValueChanged.Invoke(toggle.isOn);
	}


	private void Reset() {
		if (toggle == null) {
			toggle = GetComponent<Toggle>();
		}
	}
}
