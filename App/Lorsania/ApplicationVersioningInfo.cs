/*
 * Holds serializable versioning data: the latest version with its link, deprecated versions that
 * each carry a title, content and blocking flag, news entries, a bug report link, and default UI
 * strings. TryGetDeprecatedVersion looks up a deprecated entry by its version string.
 */
using System;

namespace Lorsania
{
    [Serializable]
    public class ApplicationVersioningInfo
    {
        [Serializable]
        public class VersionInfo
        {
            public string Version;
            public string URL;
        }
        
        [Serializable]
        public class DeprecatedVersionInfo
        {
            public string Version;
            public string Title;
            public string Content;
            public bool IsBlocked;
        }
        
        [Serializable]
        public class NewsItem
        {
            public string Title;
            public string Content;
            public string ButtonLabel;
            public string URL;
        }
        
        public string BugReportURL;
        
        public VersionInfo LatestVersion;

        public DeprecatedVersionInfo[] DeprecatedVersions;

        public NewsItem[] News;

        /// <summary>
        /// Holds a {0} placeholder, so it has to go through a format call with one argument before
        /// it is shown.
        /// </summary>
        public string DefaultDeprecatedVersionTitle = "Lorsania Builder v{0} has been deprecated";
        public string DefaultNewsButtonLabel = "Check out the rest here";
        public string BlockedVersionMessage = "Please update to a supported version to continue";
        public string NonBlockedVersionMessage = "We recommend updating to a supported version as soon as possible";
        
        public string Continue = "Continue";
        public string OpenDownloadSite = "Open Download Site";
        public string ExitApplication = "Exit Application";
        
        /// <summary>
        /// Scans the array in order and returns the first entry whose Version equals the given
        /// string exactly, so with duplicates the earliest one wins. A null array or no match
        /// yields false with a null out value.
        /// </summary>
        public bool TryGetDeprecatedVersion(string version, out DeprecatedVersionInfo deprecatedVersion)
        {
            if (DeprecatedVersions == null)
            {
                deprecatedVersion = null;
                return false;
            }
            foreach (DeprecatedVersionInfo info in DeprecatedVersions)
            {
                if (info.Version == version)
                {
                    deprecatedVersion = info;
                    return true;
                }
            }
            deprecatedVersion = null;
            return false;
        }
    }
}
