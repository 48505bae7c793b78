/*
 * Opens outside pages from the game. The wishlist opens in the Steam overlay when Steam is
 * initialized and the overlay is enabled; otherwise it opens in the system browser. The
 * discussions and survey pages always open in the browser.
 */
using UnityEngine;
using Steamworks;


public class SteamLinks : MonoBehaviour
{
    private const string SteamPageLink = "https://store.steampowered.com/app/2576410/Disco_Samurai/";
    private const string SteamDiscussionsLink = "https://steamcommunity.com/app/2576410/discussions/";
    private const string GoogleSurveyLink = "https://docs.google.com/forms/d/e/SURVEY_FORM_ID/viewform?usp=sf_link";


    public static void OpenWishlistPage()
    {
        // Both conditions must hold, because the overlay call needs a running Steam client with
        // the overlay turned on.
        if (SteamManager.Initialized && SteamUtils.IsOverlayEnabled())
        {
            SteamFriends.ActivateGameOverlayToStore(new AppId_t(2576410),
                EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
            return;
        }

        Application.OpenURL(SteamPageLink);
    }

    public static void OpenDiscussionsPage()
    {
        Application.OpenURL(SteamDiscussionsLink);
    }

    public static void OpenSurveyPage()
    {
        Application.OpenURL(GoogleSurveyLink);
    }
}
