/*
 * Creates toasts by cloning a hidden template under the template's own parent and keeps a list of
 * the ones open. A toast can be closed by hand, through CloseAll, or on its own when a given
 * action reference fires. Closing plays the hide animation and destroys the object a few seconds
 * later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class ToastController : MonoBehaviour
{
    [SerializeField] private Toast toastTemplate;

    private List<Toast> toasts = new();


    private void Start()
    {
        // The template stays hidden and inactive, and only its clones are ever shown.
        toastTemplate.HideInstant();
        toastTemplate.gameObject.SetActive(false);
    }


    public Toast Show(string message, ActionReference onShowFinish)
    {
        var toast = Show(message);

        Action onFinish = null;
        // Declared as null first so the lambda can refer to itself and unsubscribe after firing
        // once.
        onFinish = () =>
        {
            onShowFinish.Unsubscribe(onFinish);
            CloseToast(toast);
        };

        onShowFinish.Subscribe(onFinish);

        return toast;
    }

    public Toast Show(string message)
    {
        var toast = Instantiate(toastTemplate, toastTemplate.transform.parent);
        toast.gameObject.SetActive(true);
        toast.Show(message);
        toasts.Add(toast);

        return toast;
    }

    public void CloseToast(Toast toast)
    {
        if (toast == null)
            return;

        toast.Hide();

        toasts.Remove(toast);
        // Removed from the list at once but destroyed only after 5 s, leaving time for the hide
        // animation.
        Destroy(toast.gameObject, 5.0f);
    }

    public void CloseAll()
    {
        // Iterates over a copy because CloseToast removes items from the list being looped over.
        foreach (var toast in new List<Toast>(toasts))
            CloseToast(toast);
    }
}
