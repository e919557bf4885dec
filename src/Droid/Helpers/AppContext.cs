using System;
using Android.App;
using Android.Content;

namespace RadiologyMeasurements.Droid.Helpers
{
    /// <summary>
    /// Exposes the application's context, which the system has attached to its base context.
    /// </summary>
    public class AppContext : Application
    {
        public AppContext()
        {
        }

        public static Context getContext()
        {
            return Application.Context;
        }
    }
}
