/*
 * Defines the game's achievements on a Steam-backed achievement system and drives them from game
 * events. Setup builds the system, subscribes its Steam upload to the game-saved action, creates
 * each achievement from a string ID, and initializes it. Subscribe then wires level-finished and
 * keychain-unlock events. It also hands back a callback that the caller must invoke for each new
 * GameplayEventsTracker, so that tracker's combat events and level stats feed the remaining
 * achievements. Counter achievements keep lifetime totals in PlayerPrefs and report them as
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.IUnified;
using Utility;

namespace ValvaZa.Achievements
{
    public class GameAchievements
    {
        /// <summary>
        /// Must run before any other member. Until it does, activeAchievementSystem and every
        /// achievement property are null.
        /// </summary>
        public void Setup(ActionReference onGameSaved)
        {
            activeAchievementSystem = SetupAchievementSystem(onGameSaved);
            activeAchievementSystem.Initialize();
        }

        private IAchievementSystem SetupAchievementSystem(ActionReference onGameSaved)
        {
            // Assigned before any DefineX call, because the local factories pass this property
            // into each achievement they create.
            SteamAchievementSystem = new SteamAchievementSystem();
            // Each time the game is saved, the Steam system's UploadToSteam runs.
            onGameSaved.Subscribe(SteamAchievementSystem.UploadToSteam);

            BeatGameAchievement = DefineBooleanAchievement("beat_game_achievement");
            BeatGameOnHardcoreDifficultyAchievement = DefineBooleanAchievement("beat_game_on_hardcore_difficulty_achievement");
            CompleteChapterNightclubsAchievement = DefineBooleanAchievement("complete_chapter_nightclubs_achievement");
            CompleteChapterGardensAchievement = DefineBooleanAchievement("complete_chapter_gardens_achievement");
            CompleteChapterCybergainAchievement = DefineBooleanAchievement("complete_chapter_cybergain_achievement");
            CompleteChapterMetroAchievement = DefineBooleanAchievement("complete_chapter_metro_achievement");
            CompleteChapterStreetsAchievement = DefineBooleanAchievement("complete_chapter_streets_achievement");
            CompleteChapterGalleryAchievement = DefineBooleanAchievement("complete_chapter_gallery_achievement");
            CompleteChapterHeadquartersAchievement = DefineBooleanAchievement("complete_chapter_headquarters_achievement");
            UnlockAllKeychainsAchievement = DefineIntAchievement("unlock_all_keychains_achievement");
            KickEnemyUnderVehicleAchievement = DefineBooleanAchievement("kick_enemy_under_vehicle_achievement");
            EnemyHitByAllPowersAchievement = DefineBooleanAchievement("enemy_hit_by_all_powers_achievement");
            KillXEnemiesWithPistolAchievement = DefineIntAchievement("kill_x_enemies_with_pistol_achievement");
            KillXEnemiesWithKickHazardAchievement = DefineIntAchievement("kill_x_enemies_with_kick_hazard_achievement");
            StunXEnemiesWithThrowAchievement = DefineIntAchievement("stun_x_enemies_with_throw_achievement");

            ReflectionUtility.GetPropertiesImplementingInterface<IBooleanAchievement>(this).Concat<object>(ReflectionUtility.GetPropertiesImplementingInterface<IIntAchievement>(this));

            return SteamAchievementSystem;

            IBooleanAchievement DefineBooleanAchievement(string commonStringID) => new ISteamBooleanAchievement(SteamAchievementSystem, commonStringID);
            // Counter achievements also get a stat ID made by appending _stat. For example,
            // kill_x_enemies_with_pistol_achievement gets
            // kill_x_enemies_with_pistol_achievement_stat.
            IIntAchievement DefineIntAchievement(string commonStringID) => new ISteamIntAchievement(SteamAchievementSystem, commonStringID, $"{commonStringID}_stat");
        }

        /// <summary>
        /// Both this method and CompleteAllAchievements forward to the active system, so both need
        /// Setup to have run.
        /// </summary>
        public void ClearAllAchievements()
        {
            activeAchievementSystem.ClearAll();
        }

        public void CompleteAllAchievements()
        {
            activeAchievementSystem.CompleteAll();
        }

        /// <summary>
        /// The handlers are local functions that close over these arguments, so the chapter array,
        /// level list and keychain list are read when events fire. The out callback is only handed
        /// back here; the caller must call it with each GameplayEventsTracker it creates.
        /// </summary>
        public void Subscribe(Chapter[] mainChapters, LevelsPlayer levelsPlayer, LevelsManager levelsManager, IReadOnlyList<Keychain> allKeychains, out Action<GameplayEventsTracker> subscribeToGameplayEvents)
        {
            levelsPlayer.OnLevelFinishedEvent += LevelCompleted;
            levelsPlayer.OnLevelFinishedEvent += ChapterCompleted;
            foreach (Keychain keychain in allKeychains)
            {
                keychain.OnUnlock += AllKeychainsUnlocked;
            }
            subscribeToGameplayEvents = OnGameplayEventsTrackerInstantiated;
            return;

            void LevelCompleted(Level level)
            {
                // Only finishing the last entry of levelsManager.Levels counts as beating the
                // game.
                if (level != levelsManager.Levels.Last())
                    return;
                // Hardcore awards only its own achievement, not BeatGameAchievement as well. Any
                // difficulty value not listed awards nothing.
                switch (PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.DifficultyLevel)
                {
                    case DifficultyLevel.Easy or DifficultyLevel.Normal or DifficultyLevel.Hard:
                        BeatGameAchievement.SetCompleted();
                        break;
                    case DifficultyLevel.Hardcore:
                        BeatGameOnHardcoreDifficultyAchievement.SetCompleted();
                        break;
                }
            }
            
            void ChapterCompleted(Level level)
            {
                // Finds the main chapter whose final level is the one just finished. Chapters with
                // no levels are skipped, so Last is never called on an empty array.
                int index = mainChapters.FirstIndexWhere(x => x.GetLevels().Length > 0 && x.GetLevels().Last() == level);
                // The chapter's position picks the achievement: for example, finishing the last
                // level of mainChapters[3] completes the Metro achievement. An index outside the
                // array gets null from ElementAtOrDefault, and positions past 6 map to null; in
                // either case nothing is set.
                IBooleanAchievement achievement = mainChapters.ElementAtOrDefault(index) != null ? index switch
                {
                    0 => CompleteChapterNightclubsAchievement,
                    1 => CompleteChapterGardensAchievement,
                    2 => CompleteChapterCybergainAchievement,
                    3 => CompleteChapterMetroAchievement,
                    4 => CompleteChapterStreetsAchievement,
                    5 => CompleteChapterGalleryAchievement,
                    6 => CompleteChapterHeadquartersAchievement,
                    _ => null
                } : null;
                achievement?.SetCompleted();
            }

            void AllKeychainsUnlocked()
            {
                // Recounts every keychain on each unlock and reports the absolute total. For
                // example, 5 of 12 unlocked gives SetProgress(5), so a repeated event cannot push
                // the count past the real number.
                int unlockedCount = allKeychains.Count(x => x.Unlocked);
                UnlockAllKeychainsAchievement.SetProgress(unlockedCount);
            }

            // Hooks the tracker's one-off events to boolean achievements, and its per-level stat
            // counters to the lifetime counter achievements.
            void OnGameplayEventsTrackerInstantiated(GameplayEventsTracker gameplayEventsTracker)
            {
                gameplayEventsTracker.RecentlyKickedEnemyHitByVehicle += KickedEnemyHitByVehicle;
                gameplayEventsTracker.EnemyHitByAllPowers += HitByAllPowers;
                gameplayEventsTracker.LevelStats.EnemiesKilledWithPistol.OnChanged += EnemyKilledWithPistol;
                gameplayEventsTracker.LevelStats.EnemiesKilledByKickHazard.OnChanged += EnemyKilledByKickInHazard;
                gameplayEventsTracker.LevelStats.EnemiesStunnedWithThrow.OnChanged += EnemyStunnedWithThrow;
                return;

                void KickedEnemyHitByVehicle() => KickEnemyUnderVehicleAchievement.SetCompleted();
                void HitByAllPowers() => EnemyHitByAllPowersAchievement.SetCompleted();
                void EnemyKilledWithPistol(StatChangeDetails<int> changeData)
                {
                    const string playerPrefsKey = "GameAchievementsData_EnemiesKilledWithPistol";
                    // Only increases are counted; a zero or negative change leaves the lifetime
                    // total untouched.
                    if (changeData.Change <= 0)
                        return;
                    // PlayerPrefs.GetInt returns 0 for a missing key, so the total starts from
                    // zero. For example, a stored 7 plus a change of 2 saves 9 and sets progress
                    // to 9.
                    int count = UnityEngine.PlayerPrefs.GetInt(playerPrefsKey) + changeData.Change;
                    UnityEngine.PlayerPrefs.SetInt(playerPrefsKey, count);
                    // Flushes PlayerPrefs to disk now rather than waiting for Unity's save on
                    // application quit.
                    UnityEngine.PlayerPrefs.Save();
                    KillXEnemiesWithPistolAchievement.SetProgress(count);
                }
                // Same accumulate-save-report steps as the pistol counter, under its own
                // PlayerPrefs key.
                void EnemyKilledByKickInHazard(StatChangeDetails<int> changeData)
                {
                    const string playerPrefsKey = "GameAchievementsData_EnemiesKilledByKickHazard";
                    if (changeData.Change <= 0)
                        return;
                    int count = UnityEngine.PlayerPrefs.GetInt(playerPrefsKey) + changeData.Change;
                    UnityEngine.PlayerPrefs.SetInt(playerPrefsKey, count);
                    UnityEngine.PlayerPrefs.Save();
                    KillXEnemiesWithKickHazardAchievement.SetProgress(count);
                }
                // Same accumulate-save-report steps again, for throw stuns, with a separate key.
                void EnemyStunnedWithThrow(StatChangeDetails<int> changeData)
                {
                    const string playerPrefsKey = "GameAchievementsData_EnemiesStunnedWithThrow";
                    if (changeData.Change <= 0)
                        return;
                    int count = UnityEngine.PlayerPrefs.GetInt(playerPrefsKey) + changeData.Change;
                    UnityEngine.PlayerPrefs.SetInt(playerPrefsKey, count);
                    UnityEngine.PlayerPrefs.Save();
                    StunXEnemiesWithThrowAchievement.SetProgress(count);
                }
            }
        }
        
        /// <summary>
        /// Set only inside SetupAchievementSystem and null until Setup runs. The achievement
        /// properties below follow the same rule.
        /// </summary>
        public SteamAchievementSystem SteamAchievementSystem { get; private set; }
        public IBooleanAchievement BeatGameAchievement { get; private set; }
        public IBooleanAchievement BeatGameOnHardcoreDifficultyAchievement { get; private set; }
        public IBooleanAchievement CompleteChapterNightclubsAchievement { get; private set; }
        public IBooleanAchievement CompleteChapterGardensAchievement { get; private set; }
        public IBooleanAchievement CompleteChapterCybergainAchievement { get; private set; }
        public IBooleanAchievement CompleteChapterMetroAchievement { get; private set; }
        public IBooleanAchievement CompleteChapterStreetsAchievement { get; private set; }
        public IBooleanAchievement CompleteChapterGalleryAchievement { get; private set; }
        public IBooleanAchievement CompleteChapterHeadquartersAchievement { get; private set; }
        public IIntAchievement UnlockAllKeychainsAchievement { get; private set; }
        public IBooleanAchievement KickEnemyUnderVehicleAchievement { get; private set; }
        public IBooleanAchievement EnemyHitByAllPowersAchievement { get; private set; }
        public IIntAchievement KillXEnemiesWithPistolAchievement { get; private set; }
        public IIntAchievement KillXEnemiesWithKickHazardAchievement { get; private set; }
        public IIntAchievement StunXEnemiesWithThrowAchievement { get; private set; }
        
        /// <summary>
        /// Holds the same object as SteamAchievementSystem, used through the interface for
        /// Initialize, ClearAll and CompleteAll.
        /// </summary>
        private IAchievementSystem activeAchievementSystem;
    }
}
