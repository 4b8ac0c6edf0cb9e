// Stand-in for the package Microsoft.AppCenter.Crashes, which no registry serves: the crash
// report goes to standard error instead of the App Center service.
using System;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }
}
