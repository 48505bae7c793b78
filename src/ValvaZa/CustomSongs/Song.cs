/*
 * Wraps either a custom song or a built-in song, never both, since the private constructor is
 * reached only through two factories that each pass null for the other; Name reads from whichever
 * one is set.
 */
using UnityEngine;

namespace ValvaZa.CustomSongs
{
    public class Song
    {
        public CustomSongData CustomSong { get; }
        public SegmentedSong BuiltInSong { get; }
        public string Name => CustomSong == null ? BuiltInSong.name : CustomSong.Name;

        private Song(CustomSongData customSong, SegmentedSong builtInSong)
        {
            CustomSong = customSong;
            BuiltInSong = builtInSong;
        }

        public static Song CreateCustom(CustomSongData customSong) => new Song(customSong, null);
        public static Song CreateBuiltIn(SegmentedSong builtInSong) => new Song(null, builtInSong);
    }
}
