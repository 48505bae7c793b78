/*
 * Shows one dialogue avatar at a time by cloning a hidden template under the same parent. On each
 * Show the previous clone plays a weak hide and is destroyed when it ends. Hide does the same with
 * a strong hide and leaves no current avatar.
 */
using MibeNo.Dialogues;
using UnityEngine;

public class DialogueAvatarController : MonoBehaviour
{
    [SerializeField]
    private DialogueAvatarUI avatarTemplate;

    private DialogueAvatarUI currentAvatar;

    private void Awake()
    {
        avatarTemplate.gameObject.SetActive(false);
    }

    public void Show(ICharacter character, bool useCasualAvatars)
    {
        DialogueAvatarUI oldAvatar = currentAvatar;
        if (oldAvatar != null)
        {
            oldAvatar.Hide(() =>
            {
                Destroy(oldAvatar.gameObject);
            }, false);
        }

        DialogueAvatarUI newAvatar = Instantiate(avatarTemplate, avatarTemplate.transform.parent);
        newAvatar.gameObject.SetActive(true);
        // The strong entry is used only when no avatar was current, so switching speakers uses the
        // shorter weak offset.
        newAvatar.Show(character, useCasualAvatars, currentAvatar == null);

        currentAvatar = newAvatar;
    }

    public void Hide()
    {
        if (currentAvatar != null)
        {
            DialogueAvatarUI hiddenAvatar = currentAvatar;
            hiddenAvatar.Hide(() =>
            {
                Destroy(hiddenAvatar.gameObject);
            }, true);
            currentAvatar = null;
        }
    }
}
