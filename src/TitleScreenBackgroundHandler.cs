/*
 * Each frame, sends the background controller a target offset taken from either the gamepad or the
 * mouse.
 */
using UnityEngine;

public class TitleScreenBackgroundHandler : MonoBehaviour
{
    [SerializeField] private float controllerSensitivity = 1f;
    [SerializeField] private TitleScreenBackgroundController titleScreenBackgroundController;
    
    private void Update()
    {
        Vector2 normalizedMousePos;
        if (Singleton<InputManager>.GetInstance().IsUsingGamepad())
        {
            Vector2 direction = Singleton<InputManager>.GetInstance().ActionsHandler.UI_Direction.Value;
            // The stick nudges the existing target, so the offset builds up and stays put when the
            // stick is released; the controller clamps it to [-1, 1].
            normalizedMousePos = titleScreenBackgroundController.TargetNormalizedOffset + direction * controllerSensitivity * Time.deltaTime;
        }
        else
        {
            normalizedMousePos = Vector2.Scale(Input.mousePosition, new Vector2(1f / Screen.width, 1f / Screen.height));
            normalizedMousePos = new Vector2(Mathf.Clamp01(normalizedMousePos.x), Mathf.Clamp01(normalizedMousePos.y));
            // Maps the 0..1 screen fraction to -1..1, e.g. a cursor a quarter of the way across
            // gives x = -0.5.
            normalizedMousePos = (normalizedMousePos - Vector2.one * 0.5f) * 2f;                
        }

        titleScreenBackgroundController.SetTargetOffset(normalizedMousePos);
    }
}
