/*
 * Debug helper that unlocks and completes every level of the screen's current chapter, saves, then
 * rebuilds the level list.
 */
using UnityEngine;

public class LevelSelectScreenDebug : MonoBehaviour
{
	[SerializeField] private LevelSelectScreen levelSelectScreen;

	public void UnlockAll()
	{
		foreach (var level in levelSelectScreen.Chapter.GetLevels())
		{
			level.Unlocked = true;
			GameManager.Instance.SetLevelCompleted(level);
		}
		GameManager.Instance.SaveGameData();
		levelSelectScreen.Refresh();
	}
}
