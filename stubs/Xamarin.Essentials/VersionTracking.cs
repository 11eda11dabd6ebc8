// Stand-in for Xamarin.Essentials: version tracking, recording the app's version for the run in
// which Track is called.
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
            currentVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
                ?? assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// The version Track recorded in this run; null when it has not been called.
        /// </summary>
        public static string CurrentVersion => currentVersion;
    }
}
