// Stand-in for Xamarin.Essentials: version tracking, recording the app's version in a file in the
// stand-in storage root.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        private static string currentVersion;

        /// <summary>
        /// Records the version of the assembly that calls it (the app's).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Track()
        {
            var assembly = Assembly.GetCallingAssembly();
            var version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
                ?? assembly.GetName().Version.ToString();
            var path = FilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, version);
            currentVersion = version;
        }

        /// <summary>
        /// The version Track recorded, in this run or an earlier one; null when none was.
        /// </summary>
        public static string CurrentVersion
        {
            get
            {
                var path = FilePath();
                return currentVersion ?? (File.Exists(path) ? File.ReadAllText(path) : null);
            }
        }

        private static string FilePath()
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
            return Path.Combine(root, "VersionTracking.txt");
        }
    }
}
