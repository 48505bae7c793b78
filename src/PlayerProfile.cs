/// <summary>
/// Holds one player's playthrough data, whether the game has been beaten, and a chosen custom song.
/// After construction, BeatenGame can only change from false to true.
/// </summary>
public class PlayerProfile {
	public PlaythroughData PlaythroughData { get; }
	public bool BeatenGame { get; private set; }

	public ValvaZa.CustomSongs.Song CustomSong { get; private set; }

	public PlayerProfile(PlaythroughData playthroughData, bool beatenGame, ValvaZa.CustomSongs.Song customSong) {
		PlaythroughData = playthroughData;
		BeatenGame = beatenGame;
		CustomSong = customSong;
	}

	public void MarkGameBeaten() {
		BeatenGame = true;
	}

	public ValvaZa.CustomSongs.Song SetCustomSong(ValvaZa.CustomSongs.Song customSong) {
		// The song just assigned is returned to the caller.
		return CustomSong = customSong;
	}
}
