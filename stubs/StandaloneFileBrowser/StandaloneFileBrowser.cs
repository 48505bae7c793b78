// Stand-in for SFB.StandaloneFileBrowser (StandaloneFileBrowser): the native file dialogs. There is
// no desktop to show one on, so the "picked" paths are what the environment variable
// MIBENO_FILE_DIALOG_PATH names (several separated by the platform's path separator); when it names
// nothing the dialog counts as cancelled. Its calls follow the game's SFB.IStandaloneFileBrowser
// (this assembly can't implement that interface, which lives in the game).
using System;
using System.Linq;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        private const string DialogPathVariable = "MIBENO_FILE_DIALOG_PATH";

        // The sync call returns the picked paths; an empty array means the dialog was cancelled.
        // Without multiselect only the first named path is picked.
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            var paths = PickedPaths();
            return multiselect ? paths : paths.Take(1).ToArray();
        }

        private static string[] PickedPaths()
        {
            var value = Environment.GetEnvironmentVariable(DialogPathVariable);
            if (string.IsNullOrWhiteSpace(value))
            {
                return new string[0];
            }
            return value.Split(System.IO.Path.PathSeparator)
                .Select(p => p.Trim())
                .Where(p => p.Length > 0)
                .ToArray();
        }
    }
}
