/*
 * Shows a PlayerDash's charges as an image fill ratio, refreshed whenever the dash reports a
 * charge change; for example 1 of 3 charges fills a third.
 */
using UnityEngine;
using UnityEngine.UI;

public class DashUI : MonoBehaviour
{
    [SerializeField]
    private PlayerDash playerDash;
    [SerializeField]
    private Image chargesImage;

    private void Start()
    {
        if (playerDash != null)
            SetPlayerDash(playerDash);
    }

    private void OnDestroy()
    {
        if (playerDash != null)
            playerDash.OnDashChargesChanged -= UpdateCharges;
    }

    public void SetPlayerDash(PlayerDash playerDash)
    {
        // The handler is dropped from any earlier dash before switching, so only one dash drives
        // the image.
        if (this.playerDash != null)
            this.playerDash.OnDashChargesChanged -= UpdateCharges;

        this.playerDash = playerDash;
        UpdateCharges();
        playerDash.OnDashChargesChanged += UpdateCharges;
    }

    private void UpdateCharges()
    {
        chargesImage.fillAmount = (float)playerDash.CurrentCharges / (float)playerDash.MaxCharges;
    }
}
