/*
 * Runs races back to back with fixed settings. It sets every volume control to 0.7, waits two
 * frames, gives the manager its rhythm context and UI, and starts the level song. A coroutine then
 * repeats forever: start a race, start its obstacle sequence, wait for a win or loss, pause one
 * second, and destroy the race.
 */
using ValvaZa.DiscoSamurai.Racing;
using System.Collections;
using MibeNo.Audio;
using UnityEngine;

namespace ValvaZa.DiscoSamurai.Racing
{
    public class RaceTesting : MonoBehaviour
    {
        [SerializeField] private RythmContext rhythmContext;
        [SerializeField] private RaceManager raceManager;
        [SerializeField] private RaceLevelConfig raceConfig;
        [SerializeField] private RaceWorldConfig raceWorldConfig;
        [SerializeField] private GameplayUI gameplayUI;
        [SerializeField] private VolumeControl[] volumeControls;
        [SerializeField] private SegmentedSong song;

        private IEnumerator Start()
        {
            foreach (var vc in volumeControls)
            {
                vc.SetVolume(0.7f);
            }
            yield return null;
            yield return null;

            raceManager.SetRhythmContext(rhythmContext);
            raceManager.SetGameplayUI(gameplayUI);

            rhythmContext.MusicController.PlaySegmentedSong(raceConfig.Song);

            StartCoroutine(PlayLoopCoro());
        }

        IEnumerator PlayLoopCoro()
        {
            // Repeats until Unity stops the coroutine, for example when this object is destroyed.
            while (true)
            {
                bool raceFinished = false;
                // Null is passed for the allowed music intensities.
                raceManager.StartRace(raceWorldConfig, song, raceConfig.Rows, null);
                // The intro sequence is empty. The song delegate always plays the song with the
                // default start config, ignores the custom one and reports a non-custom result.
                raceManager.StartObstaclesSequence(new RaceRowConfig[] { }, raceConfig.Rows, new RaceSongConfig(song, (defaultSongConfig, customSongConfig) =>
                {
                    rhythmContext.MusicController.PlaySegmentedSong(song, true, defaultSongConfig);
                    return new RacePlaySongResult(song, false);
                }), () => { raceFinished = true; }, () => { raceFinished = true; });
                yield return new WaitUntil(() => raceFinished);
                yield return new WaitForSeconds(1f);
                raceManager.DestroyRace();
            }
        }
    }
}
