/*
 * Destroys its game object when the GameplayManager singleton raises a level restart, removing the
 * handler first so it is not left attached.
 */
using UnityEngine;

public class DestroyOnLevelRestart : MonoBehaviour
{
    void Awake()
    {
        Singleton<GameplayManager>.GetInstance().OnLevelRestart += OnLevelRestart;
    }

    void OnDestroy()
    {
        Singleton<GameplayManager>.GetInstance().OnLevelRestart -= OnLevelRestart;
    }

    private void OnLevelRestart()
    {
        Singleton<GameplayManager>.GetInstance().OnLevelRestart -= OnLevelRestart;
        Destroy(gameObject);
    }
}
