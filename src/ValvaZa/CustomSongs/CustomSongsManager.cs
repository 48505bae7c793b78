/*
 * Keeps the in-memory set of user-added songs and persists it as JSON. SaveAsJson writes each
 * song's path and settings. LoadFromJson replaces the whole set, recreating songs only for files
 * that still exist. ClearMemory frees generated data for every song except the ones passed in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ValvaZa.CustomSongs
{
    public class CustomSongsManager
    {
        [Serializable]
        private class CustomSongSerializableArrayWrap
        {
            public CustomSongSerializableData[] songsDatas;

            public CustomSongSerializableArrayWrap(CustomSongSerializableData[] songsDatas)
            {
                this.songsDatas = songsDatas;
            }
        }
        
        /// <summary>
        /// A set, so adding the same song twice keeps one entry, and iteration order is not
        /// defined.
        /// </summary>
        private HashSet<CustomSongData> songs = new();
        
        public IEnumerable<CustomSongData> Songs => songs;

        public void RegisterSong(CustomSongData song)
        {
            songs.Add(song);
        }

        public void UnregisterSong(CustomSongData song)
        {
            songs.Remove(song);
        }

        public void ClearSongs()
        {
            songs.Clear();
        }

        public bool Contains(CustomSongData song)
        {
            return songs.Contains(song);
        }

        public void RegisterSongs(IEnumerable<CustomSongData> songs)
        {
            foreach (var song in songs)
            {
                RegisterSong(song);
            }
        }

        public CustomSongData FindByPath(string path)
        {
            // Exact string match on FilePath; returns null when no song has that path.
            return songs.FirstOrDefault(x => x.FilePath == path);
        }

        public string SaveAsJson()
        {
            var serializableData = Songs.Select(x => new CustomSongSerializableData(
                x.FilePath,
                x.BPM,
                x.NormalizedBeatOffset,
                x.TrimStart,
                x.TrimEnd,
                x.VolumeScale,
                x.DetectedBpm,
                x.DetectedNormalizedOffset))
                .ToArray();

            // JsonUtility cannot serialize a top-level array, so the songs are wrapped in an
            // object with one array field.
            var serializableDataWrap = new CustomSongSerializableArrayWrap(serializableData);
            
            return JsonUtility.ToJson(serializableDataWrap);
        }

        public void LoadFromJson(string json)
        {
            // Cleared first, so null or empty JSON, or JSON without a songsDatas array, leaves no
            // songs registered.
            songs.Clear();

            if (string.IsNullOrEmpty(json)) return;
            
            var data = JsonUtility.FromJson<CustomSongSerializableArrayWrap>(json);

            if (data == null || data.songsDatas == null) return; 
            
            foreach (var songData in data.songsDatas)
            {
                // Songs whose file is gone are dropped silently. The display name is rebuilt from
                // the path, e.g. "/music/track.ogg" gives "track.ogg".
                if (File.Exists(songData.filePath))
                {
                    RegisterSong(new CustomSongData(
                        songData.filePath,
                        Path.GetFileName(songData.filePath),
                        songData.bpm,
                        songData.beatOffset,
                        songData.trimStart,
                        songData.trimEnd,
                        songData.volumeScale,
                        songData.detectedBpm,
                        songData.detectedNormalizedBeatOffset));
                }
            }
        }

        public void ClearMemory(params CustomSongData[] exceptions)
        {
            // Compares with the set's equality; a null entry in exceptions excludes nothing.
            var toClear = songs.Except(exceptions).ToArray();
            foreach (var song in toClear)
            {
                _ = song.ClearGeneratedData().ClearedAnyLargeData;
            }
        }
    }
}
