/// <summary>
/// Lets you provide some information about the profile of the song.
/// Control profile to your needs.
/// </summary>
public interface ISongTimeProvider
{
    /// <summary>
    /// The length of the song in seconds. If the song is looping
    /// you should consider splitting the loop into a few segments.
    /// </summary>
    float SongLength { get; }

    /// <summary>
    /// Returns current time of the song since start of playback.
    /// If song is looping consider returning time since start / segment of song time.
    /// If song has different time profile for different loops use <see cref="TimeLooped(float)"/> and 
    /// <see cref="RelativeTime(float, float)"/> if you are to do some computations with songs time.
    /// </summary>
    float GetTime();

    /// <summary>
    /// Returns the current song time of the song, but clamped at the end.
    /// Let say if you have a song with 5 minutes of music, but only first two minutes
    /// are a different segments of the song (of which lest frequency changes), then
    /// you can return file a 5 minutes
    /// </summary>
    float TimeLooped(float time);

    /// <summary>
    /// Helper to deal with a time difference in a way that different loops of the song can represent the
    /// same to <see cref="RaceTrackRow"/>. 
    /// </summary>
    /// <param name="from">Earlier time of the time difference</param>
    /// <param name="to">Later time of the time difference</param>
    /// <returns>Relative difference between the two times. Always equal or larger then 0</returns>
    /// <remarks>
    /// These will all have the 0 difference:
    /// RaceTimeProvider time = SongLength;
    /// Returns RelativeTime(0, SongLength) / RelativeTime(0, 0) / RelativeTime(00, SongLength);
    /// 
    /// To ilustrate it further - if the song didn't had different profile is second loop than first
    /// and race had a total length of twice the song length than both the end of first loop
    /// and beginning of a second loop would be considered the same time. Each row on the 
    /// track would repeat and the enemy disco hits would be in the same location on each track occurrence.
    /// </remarks>
    float RelativeTime(float from, float to);
}
