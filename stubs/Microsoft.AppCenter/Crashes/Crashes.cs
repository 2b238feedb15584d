// Stand-in for Microsoft.AppCenter.Crashes (not served here): errors go to the debug output, nothing is sent.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Debug.WriteLine("AppCenter Crashes.TrackError: " + exception);
        }
    }
}
