/*
 * Loads audio files from disk into AudioClips through UnityWebRequest, either blocking until done
 * or in a coroutine that reports through an event. Both paths share CreateClipDownloadRequest,
 * which turns a file path into a file URL and picks the decoder from the extension. Both wrap the
 * outcome in an AudioClipLoadResult.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

namespace ValvaZa.CustomSongs
{
    public class CustomSongsLoader : MonoBehaviour
    {
        [Serializable]
        private class SongDataJsonRep
        {
            public int bpm;
            public float beatOffset;
        }

        private class SongData
        {
            public int BPM { get; }
            public float BeatOffset { get; }

            public SongData(int bpm, float beatOffset)
            {
                BPM = bpm;
                BeatOffset = beatOffset;
            }
        }

        /// <summary>
        /// The subscribe and unsubscribe closures both capture the local onAudioLoaded delegate, so
        /// handlers added through the returned AudioClipLoadOp are the ones the coroutine calls.
        /// The coroutine runs synchronously only up to its first yield, so the result arrives on a
        /// later frame. A caller that subscribes right after this returns still gets it.
        /// </summary>
        public static AudioClipLoadOp CreateAudioClipFromFileAsync(MonoBehaviour coroutineOwner, string path)
        {
            Action<AudioClipLoadResult> onAudioLoaded = null;

            ActionReference<AudioClipLoadResult> opActionReference = new ActionReference<AudioClipLoadResult>
            (
                subscribe: (a) => onAudioLoaded += a,
                unsubscribe: (a) => onAudioLoaded -= a
            );
            
            coroutineOwner.StartCoroutine(CreateAudioClipFromFileCoro(
                path,
                (loadResult) =>
                    onAudioLoaded?.Invoke(loadResult)));

            return new AudioClipLoadOp(opActionReference);
        }

        /// <summary>
        /// Blocks the caller until the request is done. A clip that is null, has zero length or
        /// whose LoadAudioData returns false is reported as a failure, as is any unsuccessful
        /// request.
        /// </summary>
        public static AudioClipLoadResult CreateAudioClipFromFile(string path, bool stream = false)
        {
            var request = CreateClipDownloadRequest(path, stream);
            request.SendWebRequest();
            while (!request.isDone)
            {
            }

            if (request.result == UnityWebRequest.Result.Success)
            {
                AudioClip audioClip = DownloadHandlerAudioClip.GetContent(request);
                if (audioClip == null || audioClip.length == 0)
                    return AudioClipLoadResult.CreateFailure(AudioClipLoadFailureReason.Undefined);
                if (!audioClip.LoadAudioData())
                    return AudioClipLoadResult.CreateFailure(AudioClipLoadFailureReason.Undefined);
                return AudioClipLoadResult.CreateSuccess(audioClip);
            }

            return AudioClipLoadResult.CreateFailure(AudioClipLoadFailureReason.Undefined);
        }

        private static IEnumerator CreateAudioClipFromFileCoro(string path, Action<AudioClipLoadResult> onLoaded)
        {
            var request = CreateClipDownloadRequest(path);
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                AudioClip audioClip = DownloadHandlerAudioClip.GetContent(request);
                audioClip.LoadAudioData();
                onLoaded?.Invoke(AudioClipLoadResult.CreateSuccess(audioClip));
            }
            else onLoaded?.Invoke(AudioClipLoadResult.CreateFailure(AudioClipLoadFailureReason.Undefined));
        }

        private static UnityWebRequest CreateClipDownloadRequest(string path, bool stream = false)
        {
            string filePath = "file:///" + path;
            return new UnityWebRequest(filePath)
            {
                downloadHandler = new DownloadHandlerAudioClip(filePath, GetFileAudioType(path))
                {
                    streamAudio = stream
                }
            };
        }
        
        /// <summary>
        /// Lowercases first, so "Track.MP3" gives "mp3" and MPEG. A path with no extension, or an
        /// unlisted one, gives UNKNOWN.
        /// </summary>
        public static AudioType GetFileAudioType(string filePath)
        {
            string extension = Path.GetExtension(filePath).ToLower().TrimStart('.');

            return extension switch
            {
                "wav" => AudioType.WAV,
                "ogg" => AudioType.OGGVORBIS,
                "mp3" => AudioType.MPEG,
                _ => AudioType.UNKNOWN
            };
        }
    }
}
