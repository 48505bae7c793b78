/*
 * Stores one string as a text file at directory/fileName: Save writes it, Load reads it back and
 * Clear deletes it.
 */
using System;
using System.IO;
using UnityEngine;

namespace NewSaveSystem
{
    public class TextFileSerializationContext : ISerializationContext<string>
    {
        private string Directory { get; }
        private string FileName { get; }
        private string FilePath { get; }

        public TextFileSerializationContext(string directory, string fileName)
        {
            Directory = directory;
            FileName = fileName;
            // Joined with a forward slash, so directory "saves" and file "settings" give
            // "saves/settings", with no extension added.
            FilePath = Directory + "/" + FileName;
        }

        /// <summary>
        /// Creates the directory if needed and overwrites any existing file. Exceptions from the
        /// write are not caught here, so reaching the return means the write completed.
        /// </summary>
        public bool Save(string objectToSave)
        {
            if (!System.IO.Directory.Exists(Directory))
            {
                System.IO.Directory.CreateDirectory(Directory);
            }

            System.IO.File.WriteAllText(FilePath, objectToSave);
            return true;
        }

        /// <summary>
        /// Null means either that no file exists or that reading it failed; the failure case is
        /// also logged.
        /// </summary>
        public string Load()
        {
            if (!System.IO.File.Exists(FilePath))
            {
                return null;
            }
            try
            {
                return System.IO.File.ReadAllText(FilePath);
            }
            catch(Exception e)
            {
                Debug.LogError($"Failed to load file at {FilePath}. Exception: {e.Message}");
                return null;
            }
        }

        public void Clear()
        {
            if (System.IO.File.Exists(FilePath))
            {
                System.IO.File.Delete(FilePath);

                Debug.Log("Deleted file " + FileName);
            }
            else
            {
                Debug.Log("File " + FileName + " doesn't exist");
            }
        }
    }
}
