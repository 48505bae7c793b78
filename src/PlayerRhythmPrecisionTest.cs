/*
 * Appends to a text label, once per Kick press, the unscaled real time elapsed since Awake,
 * formatted as seconds with three decimals and one line per press.
 */
using UnityEngine;
using TMPro;

public class PlayerRhythmPrecisionTest : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI text;

    private double startTime;

    private InputMaster inputMaster;

    private void Awake()
    {
        inputMaster = new InputMaster();
        inputMaster.Enable();

        startTime = Time.realtimeSinceStartup;
    }

    private void Update()
    {
        if (inputMaster.Player.Kick.WasPressedThisFrame())
        {
            text.text += string.Format("{0:0.000}s\n", (Time.realtimeSinceStartupAsDouble - startTime));
        }
    }
}
