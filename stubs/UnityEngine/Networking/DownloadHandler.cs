// Stand-in for UnityEngine.Networking.DownloadHandler (Unity engine): what a request hands the
// bytes it received to.
namespace UnityEngine.Networking
{
    public abstract class DownloadHandler
    {
        internal DownloadHandler()
        {
        }

        // Takes the whole body of a finished request; false when it can't be processed.
        internal abstract bool ReceiveData(byte[] data, string name);
    }
}
