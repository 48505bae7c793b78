/*
 * Shows a music-changed notice and hides it three seconds later. shown tracks visibility so that
 * repeated calls do nothing. null means not yet set: Start hides instantly only in that case, so a
 * value assigned before Start is kept.
 */
using System.Collections;
using MibeNo.UI.Animations;
using UnityEngine;

public class MusicChangedUI : MonoBehaviour
{
    [SerializeField]
    private EntryAnimation entryAnimation;

    public bool? shown;
    private Coroutine delayedHideCoroutine;

    void Start()
    {
        if (shown == null)
        {
            shown = false;
            entryAnimation.HideInstant();
        }
    }

    public void ShowBriefly()
    {
        if (shown == true)
        {
            return;
        }
        shown = true;
        entryAnimation.Show();
        if(delayedHideCoroutine != null)
        {
            StopCoroutine(delayedHideCoroutine);
        }
        // While the notice is shown, calls return at the guard above, so the three seconds count
        // from the first show.
        delayedHideCoroutine = StartCoroutine(DelayedHideCoro());
    }

    public void Hide()
    {
        if (shown == false)
        {
            return;
        }
        shown = false;
        entryAnimation.Hide();
        if (delayedHideCoroutine != null)
        {
            StopCoroutine(delayedHideCoroutine);
        }
    }

    private IEnumerator DelayedHideCoro()
    {
        yield return new WaitForSeconds(3f);
        Hide();
    }
}
