/*
 * ScriptableObject asset, made from the Content/Dialogues/Character menu, that hands its
 * inspector-set name, regular and casual avatars and gender flag to dialogue code through
 * ICharacter.
 */
using UnityEngine;

namespace MibeNo.Dialogues
{
    [CreateAssetMenu(menuName = "Content/Dialogues/Character")]
    public class CharacterDefinition : ScriptableObject, ICharacter
    {
        [SerializeField]
        private UnityEngine.Localization.LocalizedString characterName;

        [SerializeField]
        private Sprite characterAvatar;

        [SerializeField]
        private Sprite casualCharacterAvatar;
        
        /// <summary>
        /// Defaults to true, so a new character asset counts as male until changed in the
        /// inspector.
        /// </summary>
        [SerializeField]
        private bool male = true;
        

        public Sprite GetAvatar()
        {
            return characterAvatar;
        }
        
        public Sprite GetCasualAvatar()
        {
            return casualCharacterAvatar;
        }

        public UnityEngine.Localization.LocalizedString GetLocalizedName()
        {
            return characterName;
        }

        public bool IsMale()
        {
            return male;
        }
    }
}
