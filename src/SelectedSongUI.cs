/*
 * Shows the selected song's name and switches between locked and unlocked content. The name comes
 * from a custom song, a built-in SegmentedSong, or a localized default label when there is none.
 * SetSong keeps the custom song for the Song property, while SetBuiltInSong clears it. The
 * change-song button raises OnChangeSongRequested.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

public class SelectedSongUI : MonoBehaviour
{
    [SerializeField]
    private GameObject unlockedContent;
    [SerializeField]
    private TMPro.TextMeshProUGUI songName;
    [SerializeField]
    private LocalizedString defaultSongLString;
    [SerializeField]
    private FloatingButton changeSongBtn;

    [SerializeField]
    private GameObject lockedContent;

    public event Action OnChangeSongRequested;

    private ValvaZa.CustomSongs.Song song;

    public ValvaZa.CustomSongs.Song Song => song;

    private void Start()
    {
        // The default label is set only if no song was given before Start, so an earlier SetSong
        // call is kept.
        if (song == null)
        {
            SetSong(null);
        }

        // Start ends in the unlocked state even if SetLocked was called before it.
        SetUnlocked();

        changeSongBtn.OnClicked += () =>
        {
            OnChangeSongRequested?.Invoke();
        };
    }

    public void SetSong(ValvaZa.CustomSongs.Song song)
    {
        this.song = song;

        if (song == null)
        {
            songName.GetComponent<LocalizeStringEvent>().StringReference = defaultSongLString;
            return;
        }   

        // Clears the localized reference before writing the plain name, so the text shows the song
        // name rather than the default label.
        songName.GetComponent<LocalizeStringEvent>().StringReference = null;
        songName.text = song.Name;
    }

    public void SetBuiltInSong(SegmentedSong song)
    {
        // Built-in songs are not stored, so Song returns null after this call.
        this.song = null;

        if (song == null)
        {
            this.songName.GetComponent<LocalizeStringEvent>().StringReference = defaultSongLString;
            return;
        }

        this.songName.GetComponent<LocalizeStringEvent>().StringReference = null;
        this.songName.text = song.name;
    }

    public void SetLocked()
    {
        unlockedContent.gameObject.SetActive(false);
        lockedContent.gameObject.SetActive(true);
    }

    public void SetUnlocked()
    {
        unlockedContent.gameObject.SetActive(true);
        lockedContent.gameObject.SetActive(false);
    }
}
