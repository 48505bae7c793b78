/*
 * Switches the camera's background objects on and off as one GameObject.
 */
using UnityEngine;

public class MainCameraController : MonoBehaviour
{
    [SerializeField] private GameObject backgrounds;

    public void EnableBackgrounds()
    {
        backgrounds.SetActive(true);
    }

    public void DisableBackgrounds()
    {
        backgrounds.SetActive(false);
    }
}
