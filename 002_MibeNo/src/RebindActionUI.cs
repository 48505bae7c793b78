using UnityEngine;

/// <summary>
/// One rebindable action in the controls settings. Nothing in the game starts an interactive
/// rebind, so cancelling only takes down the prompt that waits for the new key.
/// </summary>
public class RebindActionUI : MonoBehaviour
{
    [SerializeField] private GameObject waitingForInputOverlay;

    public void CancelRebindOperation()
    {
        if (waitingForInputOverlay != null)
        {
            waitingForInputOverlay.SetActive(false);
        }
    }
}
