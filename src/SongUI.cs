/*
 * Shows the current song's name and BPM in a text field, refreshing at Start and on each song
 * change.
 */
using UnityEngine;
using TMPro;

public class SongUI : MonoBehaviour
{
    [SerializeField]
    private SongPlayer songPlayer;
    [SerializeField]
    private TextMeshProUGUI text;

    void Start()
    {
        UpdateUI();
        songPlayer.onSongChanged += UpdateUI;
    }

    void UpdateUI()
    {
        Song song = songPlayer.CurrentSong;

        // A null song leaves both values empty.
        text.text = $"Song: {song?.name}\nBPM: {song?.BPM}";
    }
}
