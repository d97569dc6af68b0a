// Stand-in for UnityFileBrowser: open-file, open-folder and save dialogs. There is no window to
// show, so each dialog takes the next answer given to SetAnswer (typed in by the user at the
// start); with no answer waiting, the dialog counts as cancelled. Relative answers are taken
// within the dialog's directory.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;

namespace UnityFileBrowser
{
    public static class FileBrowser
    {
        private static readonly ConcurrentQueue<string[]> Answers = new ConcurrentQueue<string[]>();

        /// <summary>Queues the paths the next dialog answers with (none: that dialog is cancelled).</summary>
        public static void SetAnswer(params string[] paths)
        {
            Answers.Enqueue(paths ?? Array.Empty<string>());
        }

        /// <summary>The chosen files (only those with one of the extensions, when any are given); empty when cancelled.</summary>
        public static string[] OpenFileBrowser(string title, string directory, string[] extensions, bool multiple)
        {
            var paths = NextAnswer(directory).Where(p => HasExtension(p, extensions)).ToArray();
            return multiple ? paths : paths.Take(1).ToArray();
        }

        /// <summary>The chosen folders; empty when cancelled.</summary>
        public static string[] OpenFolderBrowser(string title, string directory, bool multiple)
        {
            var paths = NextAnswer(directory);
            return multiple ? paths : paths.Take(1).ToArray();
        }

        /// <summary>The path to save to (the first extension added when it has none); empty when cancelled.</summary>
        public static string SaveFileBrowser(string title, string directory, string defaultName, string[] extensions)
        {
            var path = NextAnswer(directory).FirstOrDefault();
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            if (Directory.Exists(path) && !string.IsNullOrEmpty(defaultName))
                path = Path.Combine(path, defaultName);
            var first = extensions?.FirstOrDefault(e => !string.IsNullOrEmpty(e) && e != "*");
            if (first != null && !Path.HasExtension(path))
                path += "." + first.TrimStart('.');
            return path;
        }

        private static string[] NextAnswer(string directory)
        {
            if (!Answers.TryDequeue(out var paths))
                return Array.Empty<string>();
            return paths.Where(p => !string.IsNullOrWhiteSpace(p))
                .Select(p => Path.IsPathRooted(p) || string.IsNullOrEmpty(directory) ? p : Path.Combine(directory, p))
                .ToArray();
        }

        private static bool HasExtension(string path, string[] extensions)
        {
            var wanted = extensions?.Where(e => !string.IsNullOrEmpty(e) && e != "*").Select(e => e.TrimStart('.')).ToArray();
            if (wanted == null || wanted.Length == 0)
                return true;
            var extension = Path.GetExtension(path).TrimStart('.');
            return wanted.Any(e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase));
        }
    }
}
