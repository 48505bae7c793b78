/*
 * Owns an enemy's status bars, which Init spawns under the gameplay UI's full-screen rect and
 * hides; Hide and Show need Init first.
 */
using UnityEngine;

public class EnemyUI : MonoBehaviour
{
    [SerializeField] private StatusBars statusBarsPrefab;

    private StatusBars statusBars;

    private void OnDestroy()
    {
        // The bars are not a child of the enemy, so they are removed here.
        if(statusBars != null)
        {
            Destroy(statusBars.gameObject);
        }
    }

    public void Init(Entity entity)
    {
        statusBars = Instantiate(statusBarsPrefab, FindObjectOfType<GameplayUI>().FullScreenRect);
        statusBars.Init(entity, entity.GetComponent<Balance>());
        Hide();
    }

    public void Hide()
    {
        statusBars.gameObject.SetActive(false);
    }

    public void Show()
    {
        statusBars.gameObject.SetActive(true);
    }
}
