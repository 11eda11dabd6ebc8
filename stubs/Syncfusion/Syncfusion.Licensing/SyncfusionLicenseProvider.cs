// Stand-in for the Syncfusion licensing library: keeps the licence key the app registers, as given.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        // The key is kept as it is; nothing makes a key or checks one.
        internal static string LicenseKey { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            LicenseKey = licenseKey;
        }
    }
}
