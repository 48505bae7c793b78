/*
 * Captures progress, keychain and song choices as an immutable snapshot that moves between the
 * live game objects and the save system. Create reads the chapters' levels, the config's keychains
 * and the player profile into a snapshot. Apply runs the other way: it writes level and keychain
 * state back into the same objects and builds a fresh PlayerProfile. Both methods flatten the
 * chapters' levels the same way, so counts stored by one line up with the indexes used by the
 * other. Progress is kept as two counts rather than per-level flags, which treats unlocked and
 * completed levels as leading runs of that flattened list.
 */
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace NewSaveSystem
{
    public class GameSaveData
    {
        // Player State
        public bool Started { get; }
        /// <summary>
        /// Number of leading levels, in flattened chapter order, that count as unlocked; Apply
        /// unlocks indexes 0 to UnlockedLevels-1.
        /// </summary>
        public int UnlockedLevels { get; }
        public int CompletedLevels { get; }
        public DifficultyLevel DifficultyLevel { get; }
        public bool BeatenGame { get; }

        // Keychains
        public Dictionary<string, GameSaveSystem.KeychainData> Keychains { get; }
        /// <summary>
        /// Holds IDs only; Apply maps them back to Keychain objects from the config.
        /// </summary>
        public string[] SelectedKeychainsIDs { get; }

        // Songs
        public string SelectedCustomSongPath { get; }
        public string SelectedBuiltInSongName { get; }

        public GameSaveData(
            bool started,
            int unlockedLevels,
            int completedLevels,
            DifficultyLevel difficultyLevel,
            bool beatenGame,
            Dictionary<string, GameSaveSystem.KeychainData> keychains,
            string[] selectedKeychains,
            string selectedCustomSongPath,
            string selectedBuiltInSongName
        )
        {
            Started = started;
            UnlockedLevels = unlockedLevels;
            CompletedLevels = completedLevels;
            DifficultyLevel = difficultyLevel;
            BeatenGame = beatenGame;
            Keychains = keychains;
            SelectedKeychainsIDs = selectedKeychains;
            
            SelectedCustomSongPath = selectedCustomSongPath;
            SelectedBuiltInSongName = selectedBuiltInSongName;
        }

        public static GameSaveData Create(Chapter[] mainChapters, GameConfig gameConfig, PlayerProfile playerProfile)
        {
            var allLevels = mainChapters.SelectMany(x => x.GetLevels()).ToArray();

            // Last matching index plus one, so everything up to the furthest unlocked level is
            // stored as unlocked: flags U,L,U,L give 2+1=3. With no unlocked level the result is
            // -1+1=0. Completed levels use the same rule.
            int unlockedFirstSeenLevel = allLevels.ToList().FindLastIndex(x => x.Unlocked) + 1;
            int completedFirstSeenLevel = allLevels.ToList().FindLastIndex(x => x.Completed) + 1;
            
            // The keychain map is built with ToDictionary, which throws if two config keychains
            // share an ID. Each song field becomes null when the profile has no custom song entry
            // or the entry lacks that kind of song.
            return new GameSaveData(
                                    playerProfile.PlaythroughData.Started,
                                    unlockedFirstSeenLevel,
                                    completedFirstSeenLevel,
                                    playerProfile.PlaythroughData.DifficultyLevel,
                                    playerProfile.BeatenGame,
                                    gameConfig.Keychains.ToDictionary(x => x.ID,
                                                                      x => new GameSaveSystem.KeychainData(
                                                                          x.Unlocked,
                                                                          x.Noticed
                                                                      )),
                                    playerProfile.PlaythroughData.SelectedKeychains.Select(x => x.ID).ToArray(),
                                    playerProfile.CustomSong?.CustomSong?.FilePath,
                                    playerProfile.CustomSong?.BuiltInSong?.name
                                    );
        }
        
        //
        // Apply state to game state
        //
        
        public void Apply(Chapter[] mainChapters, GameConfig gameConfig, out PlayerProfile playerProfile, ValvaZa.CustomSongs.CustomSongsManager customSongsManager, List<SegmentedSong> builtInSongs)
        {
            //
            // Apply to levels state
            //
            var allLevels = mainChapters.SelectMany(x => x.GetLevels()).ToArray();
            
            // Rebuilds flags from the two counts: with UnlockedLevels 3, levels 0, 1 and 2 are
            // unlocked and all others locked, whatever their state before Apply.
            for (int i = 0; i < allLevels.Length; i++)
            {
                allLevels[i].Unlocked = i < UnlockedLevels;
                allLevels[i].SetCompleted(i < CompletedLevels);
            }

            //
            // Apply keychains state
            //

            foreach (var keychain in gameConfig.Keychains)
            {
                // Every keychain is reset first, so keychains missing from the save end up locked
                // and unnoticed.
                keychain.Lock();
                keychain.SetNoticed(false);
            }

            foreach (var (keychainID, keychainData) in Keychains)
            {
                Keychain keychain = gameConfig.Keychains.FirstOrDefault(x => x.ID == keychainID);
                // IDs in the save that match no config keychain are logged and skipped instead of
                // failing the load.
                if (keychain == null) 
                {
                    Debug.LogWarning($"Keychain with ID {keychainID} specified in save file doesn't exist in game");
                    continue;
                }

                if (keychainData.unlocked)
                {
                    keychain.Unlock();
                }
                
                if (keychainData.noticed)
                {
                    keychain.SetNoticed(true);
                }
            }
            
            // Unknown selected IDs are silently dropped by the null filter, and the remaining ones
            // keep their saved order.
            var selectedKeychains = SelectedKeychainsIDs.Select(id => gameConfig.Keychains.FirstOrDefault(x => x.ID == id)).Where(x => x != null).ToArray();

            
            
            //
            // Create player profile
            //
            
            var customSongPath = customSongsManager.FindByPath(SelectedCustomSongPath);
            var builtInSong = builtInSongs.Find(x => x.name == SelectedBuiltInSongName);

            ValvaZa.CustomSongs.Song song = null;
            
            // A custom song found by the manager wins over a built-in song; if neither resolves,
            // the profile gets a null song.
            if (customSongPath != null)
            {
                song = ValvaZa.CustomSongs.Song.CreateCustom(customSongPath);
            }
            else if (builtInSong != null)
            {
                song = ValvaZa.CustomSongs.Song.CreateBuiltIn(builtInSong);
            }

            playerProfile = new PlayerProfile(
                                              new PlaythroughData(
                                                                  Started,
                                                                  DifficultyLevel,
                                                                  selectedKeychains
                                              ),
                                              BeatenGame, 
                                              song
                                              );
        }
    }
}
