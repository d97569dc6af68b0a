// Stand-in for UnityFileBrowser.FileBrowser: open-file, open-folder and save dialogs answered from
// a queue of paths that the host fills (the start's typed input); an empty queue means cancelled.
using System;
using System.Collections.Concurrent;

namespace UnityFileBrowser
{
    public static class FileBrowser
    {
        static readonly ConcurrentQueue<string[]> Answers = new ConcurrentQueue<string[]>();

        /// <summary>The paths the next dialog answers with (no paths: the dialog is cancelled).</summary>
        public static void QueueAnswer(params string[] paths) => Answers.Enqueue(paths ?? Array.Empty<string>());

        static string[] NextAnswer() => Answers.TryDequeue(out var paths) ? paths : Array.Empty<string>();

        public static string[] OpenFileBrowser(string title, string directory, string[] extensions, bool multiple)
        {
            var paths = NextAnswer();
            return multiple || paths.Length <= 1 ? paths : new[] { paths[0] };
        }

        public static string[] OpenFolderBrowser(string title, string directory, bool multiple)
        {
            var paths = NextAnswer();
            return multiple || paths.Length <= 1 ? paths : new[] { paths[0] };
        }

        /// <summary>The chosen path, or an empty string when cancelled.</summary>
        public static string SaveFileBrowser(string title, string directory, string defaultName, string[] extensions)
        {
            var paths = NextAnswer();
            return paths.Length > 0 ? paths[0] : "";
        }
    }
}
