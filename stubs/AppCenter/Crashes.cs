// Stand-in for the App Center SDK: the crash service, which writes each tracked error to standard error.
using System;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception)
        {
            Console.Error.WriteLine("[crashes] " + exception);
        }
    }
}
