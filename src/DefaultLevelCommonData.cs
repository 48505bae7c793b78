/*
 * A ScriptableObject asset exposing, read-only, a localized enemy-barrier tip and the content for
 * a keychains tutorial popup.
 */
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(menuName = "SO/DefaultLevelCommonData")]
public class DefaultLevelCommonData : ScriptableObject
{
    [SerializeField]
    private LocalizedString enemyBarrierTipLString;
    [SerializeField]
    private TutorialPopupContentData keychainsTutorialPupupData;

    public LocalizedString EnemyBarrierTipLString => enemyBarrierTipLString;
    public TutorialPopupContentData KeychainsTutorialPupupData => keychainsTutorialPupupData;
}
