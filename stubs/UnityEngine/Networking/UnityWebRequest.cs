// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity engine): a request for a local file
// (a file:// address or a plain path) reads the file at once and hands its bytes to the download
// handler; there is no network here, so any other address fails with a connection error.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            DataProcessingError = 4
        }

        private readonly string url;
        private AsyncOperation operation;

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public DownloadHandler downloadHandler { get; set; }

        public Result result { get; private set; } = Result.InProgress;

        public bool isDone => operation != null && operation.isDone;

        // Completes before it returns: the file is read and decoded on the spot.
        public AsyncOperation SendWebRequest()
        {
            if (operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; a request can be sent only once.");
            }
            operation = new AsyncOperation();
            result = Fetch();
            operation.Complete();
            return operation;
        }

        private Result Fetch()
        {
            var path = LocalPath(url);
            if (path == null || !File.Exists(path))
            {
                return Result.ConnectionError;
            }
            byte[] bytes;
            try
            {
                bytes = File.ReadAllBytes(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return Result.ConnectionError;
            }
            if (downloadHandler == null)
            {
                return Result.Success;
            }
            return downloadHandler.ReceiveData(bytes, Path.GetFileNameWithoutExtension(path)) ? Result.Success : Result.DataProcessingError;
        }

        // The file a file:// address or a plain path names; null for any other scheme.
        private static string LocalPath(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            if (!url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                return Regex.IsMatch(url, "^[A-Za-z][A-Za-z0-9+.-]+://") ? null : url;
            }
            var rest = url.Substring("file:".Length);
            if (rest.StartsWith("//", StringComparison.Ordinal))
            {
                rest = rest.Substring(2);
                if (rest.StartsWith("localhost/", StringComparison.OrdinalIgnoreCase))
                {
                    rest = rest.Substring("localhost".Length);
                }
            }
            // "file:///C:/x" names C:/x; "file:////tmp/x" (a path put after "file:///") names /tmp/x.
            rest = Regex.IsMatch(rest, @"^/+[A-Za-z]:[/\\]") ? rest.TrimStart('/') : Regex.Replace(rest, "^/+", "/");
            return File.Exists(rest) ? rest : Uri.UnescapeDataString(rest);
        }
    }
}
