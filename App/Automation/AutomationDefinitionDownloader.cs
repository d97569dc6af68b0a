/*
 * Lets the user save an automation definition file to disk. Download asks for a destination
 * through a save dialog. Only when a path is chosen does Save build the definition URL, open a
 * notification and pass the request to the web requester. The requester's callback writes the
 * response bytes to that path and reports success or failure on the same notification.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

namespace Automation
{
    public class AutomationDefinitionDownloader : IAutomationDefinitionDownloader
    {
        #region Public Properties And Fields

        public readonly IWebRequester WebRequester;

        #endregion

        public AutomationDefinitionDownloader(IWebRequester webRequester) { WebRequester = webRequester; }

        #region IAutomationDefinitionDownloader

        public void Download(string definitionName)
        {
            string path = FileBrowser.ShowSaveDialog(
                "Download Automation Definition", string.Empty, definitionName, "ghx");

            // Cancelling the dialog gives a null or empty path, and then no request is made.
            if (!string.IsNullOrEmpty(path))
            {
                Save(path, definitionName);
            }
        }

        #endregion

        private void Save(string path, string definitionName)
        {
            // The definition name is formatted into the definitions endpoint string.
            string url = string.Format(LorsaniaCloud.RhinoAPI.GeneratorDefinitions, definitionName);
            var notification = Notifications.Create($"Saving {definitionName}");
            notification.AddSubNotification(path);

            WebRequester.Get(notification, url, request => Save(notification, path, request));
        }

        private void Save(IRootNotification notification, string path, UnityWebRequest request)
        {
            var subnot = notification.AddSubNotification("Saving");

            try
            {
                FileUtilities.WriteAllBytes(path, request.downloadHandler.data);
                subnot.Set("Saved", NotificationStatus.SUCCESS);
            }
            catch (Exception exception)
            {
                // A failed write is logged and reported as an error sub-notification rather than
                // rethrown to the web requester's callback.
                Debug.LogException(exception);
                notification.AddSubNotification("Saving Failed: " + exception.GetType().Name, NotificationStatus.ERROR);
            }

            // Reached after both success and failure, so the notification is scheduled for
            // deactivation either way.
            notification.DeactivateAfterTime(false);
        }
    }
}
