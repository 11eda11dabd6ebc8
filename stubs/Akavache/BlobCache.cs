// Stand-in for the Akavache library: the two caches the app uses and their start-up.
using System;
using System.IO;

namespace Akavache
{
    public static class Registrations
    {
        /// <summary>
        /// Opens the caches under &lt;root&gt;/&lt;applicationName&gt;/, where the root is STANDIN_DATA_DIR or the
        /// user's local application data folder.
        /// </summary>
        public static void Start(string applicationName)
        {
            var root = Environment.GetEnvironmentVariable("STANDIN_DATA_DIR");
            if (string.IsNullOrEmpty(root))
            {
                root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            }
            var folder = Path.Combine(root, applicationName);
            BlobCache.LocalMachine = new FileBlobCache(Path.Combine(folder, "LocalMachine"));
            BlobCache.Secure = new FileBlobCache(Path.Combine(folder, "Secure"));
        }
    }

    public static class BlobCache
    {
        public static IBlobCache LocalMachine { get; internal set; }

        public static ISecureBlobCache Secure { get; internal set; }
    }
}
