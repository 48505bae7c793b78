/*
 * Editor helper that marks every level of every chapter unlocked and completed, saves the game
 * data, then refreshes the chapter screen.
 */
using System.Linq;
using UnityEngine;

public class ChapterSelectScreenDebug : MonoBehaviour
{
    [SerializeField]
    private ChapterSelectScreen chapterSelectScreen;

    public void UnlockAll()
    {
        foreach (Level level in chapterSelectScreen.Chapters.SelectMany(x => x.GetLevels()))
        {
            level.Unlocked = true;
            GameManager.Instance.SetLevelCompleted(level);
        }
        GameManager.Instance.SaveGameData();
        chapterSelectScreen.UpdateDisplay();
    }
}
