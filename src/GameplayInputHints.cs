using InputActionsSystem;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// Makes hints that float over things in the world: each is a copy of the hidden template showing
/// an input and a text, following a target at an offset. The caller owns the hint and destroys it.
/// </summary>
public class GameplayInputHints : MonoBehaviour
{
    [SerializeField] private GameplayInputHint hintTemplate;

    private void Awake()
    {
        hintTemplate.gameObject.SetActive(false);
    }

    public GameplayInputHint SpawnHint(IInputAction inputAction, LocalizedString hintLString, Transform target, Vector3 localPosition)
    {
        GameplayInputHint hint = Instantiate(hintTemplate, hintTemplate.transform.parent);
        hint.gameObject.SetActive(true);
        hint.SetHint(inputAction, hintLString, target, localPosition);

        return hint;
    }
}
