/*
 * Offers, once per app-data version, to delete cache folders left by older versions. The
 * constructor returns when the stored LastCleanupVersion already equals CurrentAppDataVersion, and
 * records the version when none of the folders exist. Otherwise it starts a coroutine that shows a
 * dialog after a short delay, listing each existing folder with its size. Deleting runs through
 * the DoCleanup coroutine, which records the version on success or shows the error. Ignoring
 * records the version only when "Don't show this again" is ticked, so otherwise the prompt comes
 * back the next time the controller is constructed.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Lorsania
{
    using Deets;

    public class OldDataCleanupController
    {
        /// <summary>
        /// The stored value defaults to null, so on a first run the comparison with
        /// CurrentAppDataVersion fails and the folder check follows.
        /// </summary>
        public static readonly LocalPrefs.LocalPref<string> LastCleanupVersion = LocalPrefs.String.Get("OldDataCleanupController.LastCleanupVersion", null);

        /// <summary>
        /// Changing this value makes every install whose stored value differs go through the folder
        /// check again.
        /// </summary>
        public const string CurrentAppDataVersion = "2.6.0";
        
        static readonly string[] FoldersToClean = 
        {
            "Derivatives",
            "PreppedAssets"
        };
        
        public readonly ICoroutineRunner CoroutineRunner;

        public OldDataCleanupController(ICoroutineRunner coroutineRunner)
        {
            CoroutineRunner = coroutineRunner;
            
            if (LastCleanupVersion.Value == CurrentAppDataVersion)
                return;

            if (!AnyOldFolderExists())
            {
                LastCleanupVersion.Value = CurrentAppDataVersion;
                return;
            }
            
            CoroutineRunner.StartCoroutine(WaitThenShowCleanupPrompt());
        }

        static bool AnyOldFolderExists()
        {
            for (int i = 0; i < FoldersToClean.Length; i++)
            {
                if (Directory.Exists(GetFolderPath(i)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Each folder name is joined to the cache folder with a "/".
        /// </summary>
        static string GetFolderPath(int index) => LorsaniaFolders.LorsaniaCacheFolder + "/" + FoldersToClean[index];

        IEnumerator WaitThenShowCleanupPrompt()
        {
            // The dialog is created a tenth of a second after the coroutine starts, not inside the
            // constructor.
            yield return new WaitForSeconds(0.1f);
            ShowCleanupPrompt();
        }
        
        void ShowCleanupPrompt()
        {
            IUserInputView dialog = IPopupFactory<IUserInputView>.Create();
            dialog.Title = "Cleanup Old Cached Files";
            var message = ObjectPool.AcquireStringBuilder();
            message.Append("Lorsania Builder v" + CurrentAppDataVersion + " changed the way some files are downloaded and stored.\n"
                + "The following folders from older versions are no longer used and can be deleted:");
            
            // Only folders that still exist are listed, and each size comes from a recursive walk
            // before the dialog is filled.
            for (int i = 0; i < FoldersToClean.Length; i++)
            {
                var folderPath = GetFolderPath(i);
                if (Directory.Exists(folderPath))
                {
                    long size = CalculateDirectorySize(new DirectoryInfo(folderPath));
                    message.AppendLine().Append(" - ").Append(folderPath).Append(" - ").Append(BytesToString(size));
                }
            }
            dialog.AddMultiLineTextField(ObjectPool.ReleaseToString(message));
            Deets.IToggleFieldView dontShowAgain = dialog.AddToggleField("Don't show this again");
            // The variable is declared first so the lambda can refer to the button it is assigned
            // to. After the first click it is set to null, so later clicks start no second
            // cleanup.
            Deets.ILabelledButton acceptButton = null;
            acceptButton = dialog.AddButton("Delete old files", () =>
            {
                if (acceptButton != null)
                {
                    CoroutineRunner.StartCoroutine(DoCleanup(dialog, acceptButton));
                    acceptButton = null;
                }
            }, canAccept: true);
            dialog.AddCancelButton("Ignore and keep files", () =>
            {
                // Cancelling records the version only when the toggle is on; otherwise nothing is
                // stored.
                if (dontShowAgain.Value.Value)
                    LastCleanupVersion.Value = CurrentAppDataVersion;
            });
        }
        
        /// <summary>
        /// Sums file lengths recursively through all subfolders. Any exception from reading a
        /// folder is passed on to the caller.
        /// </summary>
        public static long CalculateDirectorySize(DirectoryInfo directory)
        {
            long size = 0;

            // Add file sizes.
            FileInfo[] fis = directory.GetFiles();
            foreach (FileInfo fi in fis) {
                size += fi.Length;
            }

            // Add subdirectory sizes.
            DirectoryInfo[] dis = directory.GetDirectories();
            foreach (DirectoryInfo di in dis) {
                size += CalculateDirectorySize(di);
            }
            return size;
        }

        static readonly string[] ByteSizes = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
        /// <summary>
        /// mag is floor(log base 1024 of bytes). For 1536 bytes the log is about 1.06, so mag is 1
        /// and the result is "1.5 KB". A long peaks near 8 EB, so mag stays within the seven units,
        /// and 0 or negative input returns "0.0 B".
        /// </summary>
        public static string BytesToString(long bytes)
        {
            if (bytes <= 0)
                return "0.0 B";

            int mag = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            double adjustedSize = bytes / Math.Pow(1024, mag);
            return string.Format("{0:0.0} {1}", adjustedSize, ByteSizes[mag]);
        }
        
        private IEnumerator DoCleanup(IUserInputView dialog, Deets.ILabelledButton acceptButton)
        {
            // Stops at once if the button is already disabled, so a cleanup that is in progress is
            // not started again.
            if (!acceptButton.IsInteractable)
                yield break;
            
            acceptButton.Text = "Deleting ... please wait";
            acceptButton.IsInteractable = false;
            
            // Waits one frame so the new label and the disabled state can appear before the
            // blocking delete runs.
            yield return null;
            
            string error = DoCleanup();

            if (error == null)
            {
                LastCleanupVersion.Value = CurrentAppDataVersion;
                dialog.Hide();
                yield break;
            }
            
            // On failure the button becomes "Continue" and gains Hide as a click handler. The
            // original handler does nothing now that its captured button is null, so the click
            // only closes the dialog. The version is not recorded.
            acceptButton.Text = "Continue";
            acceptButton.IsInteractable = true;
            acceptButton.OnClick += dialog.Hide;

            dialog.AddMultiLineTextField(error);
        }

        /// <summary>
        /// Deletes each existing folder in order and stops at the first exception; folders deleted
        /// before it stay deleted. Returns null on success, or the exception type and message.
        /// </summary>
        private string DoCleanup()
        {
            try
            {
                for (int i = 0; i < FoldersToClean.Length; i++)
                {
                    var folderPath = GetFolderPath(i);
                    if (Directory.Exists(folderPath))
                    {
                        Debug.Log("Cleaning up old folder: " + folderPath);
                        Directory.Delete(folderPath, recursive: true);
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return $"{e.GetType()}: {e.Message}";
            }
        }
    }
}
