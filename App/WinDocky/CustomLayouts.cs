using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace WinDocky
{
    /// <summary>
    /// Layouts saved by the user and by LayoutAutoSave, one JSON file per layout name in the
    /// layouts folder of the app data folder.
    /// </summary>
    public static class CustomLayouts
    {
        public static string DirectoryPath => Path.Combine(Application.persistentDataPath, "Layouts");

        /// <summary>
        /// Raised after a save that asks for it; listeners must not assume the main thread.
        /// </summary>
        public static event Action OnLayoutsChangedMultithreaded;

        /// <summary>
        /// The JSON of every saved layout, ordered by file name.
        /// </summary>
        public static IEnumerable<string> Layouts
        {
            get
            {
                if (!Directory.Exists(DirectoryPath))
                {
                    yield break;
                }

                string[] files = Directory.GetFiles(DirectoryPath, "*.json");
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    yield return File.ReadAllText(file);
                }
            }
        }

        /// <summary>
        /// Returns null when no layout of that name was saved.
        /// </summary>
        public static string LoadByName(string name)
        {
            string path = GetPath(name);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        /// <summary>
        /// Stores the layout under the name inside its JSON. An existing one is only replaced when
        /// overwrite is set.
        /// </summary>
        public static void Save(string json, bool overwrite, bool raiseLayoutsChanged)
        {
            if (!WindowGroupLayout.TryParseNameOrWarn(json, out string name))
            {
                return;
            }

            string path = GetPath(name);
            if (!overwrite && File.Exists(path))
            {
                return;
            }

            Directory.CreateDirectory(DirectoryPath);
            File.WriteAllText(path, json);

            if (raiseLayoutsChanged)
            {
                OnLayoutsChangedMultithreaded?.Invoke();
            }
        }

        static string GetPath(string name)
        {
            return Path.Combine(DirectoryPath, name + ".json");
        }
    }
}
