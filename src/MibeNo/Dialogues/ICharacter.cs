/*
 * Speaker contract: localized name, regular and casual avatar sprites, and gender flag.
 */
using UnityEngine;

namespace MibeNo.Dialogues
{
    public interface ICharacter
    {
        UnityEngine.Localization.LocalizedString GetLocalizedName();

        Sprite GetAvatar();

        Sprite GetCasualAvatar();
        
        bool IsMale();
    }
}
