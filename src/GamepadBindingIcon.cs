/*
 * Sets an image to the gamepad glyph of either an input action or a single binding, and clears it
 * when no gamepad is active. The sprite is refreshed on Start, on each setter call, on scheme
 * changes, and by a polling coroutine every half second of real time.
 */
using System.Collections;
using InputActionsSystem;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class GamepadBindingIcon : MonoBehaviour
{
    [SerializeField]
    private Image image;

    [SerializeField]
    private GamepadIconsProvider gamepadIcons;

    private IInputAction inputAction;
    /// <summary>
    /// At most one of inputAction and inputBinding is set at a time, because each setter clears the
    /// other.
    /// </summary>
    private InputBinding? inputBinding;

    private void Start()
    {
        UpdateUI(Singleton<InputManager>.GetInstance().ActiveGamepad);

        var inputManager = Singleton<InputManager>.GetInstance();
        inputManager.OnSchemeChanged += OnSchemeChanged;
    }

    private void OnDestroy()
    {
        var inputManager = Singleton<InputManager>.GetInstance();
        inputManager.OnSchemeChanged -= OnSchemeChanged;
    }

    private void OnEnable()
    {
        // Unity stops an object's coroutines when it is disabled, so each enable starts one new
        // polling loop.
        StartCoroutine(AutoUpdateCoro());
    }

    private IEnumerator AutoUpdateCoro()
    {
        while (true)
        {
            // A realtime wait keeps polling even when the time scale is zero.
            yield return new WaitForSecondsRealtime(0.5f);
            UpdateUI(Singleton<InputManager>.GetInstance().ActiveGamepad);
        }
    }

    public void SetInputAction(IInputAction inputAction)
    {
        this.inputAction = inputAction;
        this.inputBinding = null;
        UpdateUI(Singleton<InputManager>.GetInstance().ActiveGamepad);
    }

    public void SetInputBinding(InputBinding inputBinding)
    {
        this.inputAction = null;
        this.inputBinding = inputBinding;
        UpdateUI(Singleton<InputManager>.GetInstance().ActiveGamepad);
    }

    private void OnSchemeChanged(InputManager.SchemeChangeData schemeChangeData)
    {
        UpdateUI(schemeChangeData.Gamepad);
    }

    private void UpdateUI(GamepadType gamepadType)
    {
        if (gamepadType == GamepadType.None)
        {
            image.sprite = null;
            return;
        }

        // A binding takes priority over an action, and with neither set the sprite is cleared.
        if (inputBinding != null)
        {
            image.sprite = InputActionsSystem.Unity.UnityInputIconProvider.GetSprite(inputBinding);
            return;
        }

        if (inputAction != null)
        {
            image.sprite = inputAction.GetSprite();
            return;
        }

        image.sprite = null;
    }
}
