/*
 * Declares native file dialogs for opening files, opening folders and saving. Each comes in a
 * blocking form that returns paths and an async form that reports them through a callback.
 */
using System;

namespace SFB
{
    public interface IStandaloneFileBrowser
    {
        /// <summary>
        /// Returns an array of paths; multiselect lets more than one be chosen.
        /// </summary>
        string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect);
        string[] OpenFolderPanel(string title, string directory, bool multiselect);
        string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions);

        void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb);
        void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb);
        void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb);
    }
}
