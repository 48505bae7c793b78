/*
 * Static holder for the active profile. LoadProfile reads a save slot, applies it to the chapters
 * and config, and keeps the resulting profile and its index. SaveProfile builds save data from
 * that profile and writes it back to the same index.
 */
using System.Collections.Generic;
using NewSaveSystem;
using ValvaZa.CustomSongs;

public static class PlayerProfileManager {
	public static PlayerProfile CurrentPlayerProfile { get; private set; }

	/// <summary>
	/// Stays -1 until a profile loads, so calling SaveProfile first passes index -1 and a null
	/// profile.
	/// </summary>
	public static int CurrentProfileIndex { get; private set; } = -1;
	
	public static void LoadProfile(int profileIndex, GameSaveSystem gameSaveSystem, Chapter[] mainChapters, GameConfig gameConfig, 
		CustomSongsManager customSongsManager, List<SegmentedSong> builtInSongs, bool clean = false) {

		// The clean flag is passed through unchanged to GameSaveSystem.Load.
		gameSaveSystem.Load(profileIndex, clean).Apply(mainChapters, gameConfig, out var playerProfile, 
			customSongsManager, builtInSongs);
		CurrentPlayerProfile = playerProfile;
		CurrentProfileIndex = profileIndex;
	}
	
	public static void SaveProfile(GameSaveSystem gameSaveSystem, Chapter[] mainChapters, GameConfig gameConfig) {
		var profileData = NewSaveSystem.GameSaveData.Create(mainChapters, gameConfig, CurrentPlayerProfile);
		gameSaveSystem.Save(CurrentProfileIndex, profileData);
	}
}
