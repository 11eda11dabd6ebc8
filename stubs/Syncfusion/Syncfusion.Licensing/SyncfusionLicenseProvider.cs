// Stand-in for the Syncfusion licensing library: validates no key. Every key the app registers is
// refused, which is said once per process on standard error; the controls run unlicensed.
using System;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        private static bool refusalReported;

        /// <summary>
        /// Refuses the key, whatever it is, and reports the refusal (without the key) the first time only.
        /// </summary>
        public static void RegisterLicense(string licenseKey)
        {
            if (refusalReported)
            {
                return;
            }
            refusalReported = true;
            Console.Error.WriteLine("Syncfusion licence: the registered key was refused; the controls run unlicensed.");
        }
    }
}
