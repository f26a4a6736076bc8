/*
 * Caches the Marketplace trial status once, on first use of the class; with a debugger attached,
 * IsTrial is forced to true.
 */
using Microsoft.Phone.Marketplace;
using System.Diagnostics;


namespace TapLock
{
    public static class TrialManager
    {
        static bool isTrial;
        public static bool IsTrial { get { return isTrial; } }

        static TrialManager()
        {
            isTrial = true;
            var license = new LicenseInformation();
            isTrial = license.IsTrial();

            if (Debugger.IsAttached)
            {
                isTrial = true;
            }
        }
    }
}
