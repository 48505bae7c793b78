// Stand-in for UnityEngine.Networking.DownloadHandlerAudioClip (Unity engine): decodes the received
// WAV, MP3 or Ogg Vorbis file into an AudioClip with real samples. An unknown type is told from the
// file's first bytes. The whole file is decoded, streamed or not.
namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly AudioType audioType;
        private AudioClip clip;

        public DownloadHandlerAudioClip(string uri, AudioType audioType)
        {
            this.audioType = audioType;
        }

        public bool streamAudio { get; set; }

        // The clip of a request that succeeded, else null.
        public static AudioClip GetContent(UnityWebRequest www)
        {
            return www.result == UnityWebRequest.Result.Success ? (www.downloadHandler as DownloadHandlerAudioClip)?.clip : null;
        }

        internal override bool ReceiveData(byte[] data, string name)
        {
            clip = AudioDecoder.Decode(data, audioType, name);
            return clip != null;
        }
    }
}
