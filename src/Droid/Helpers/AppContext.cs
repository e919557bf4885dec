using System;
using Android.App;
using Android.Content;

namespace RadiologyMeasurements.Droid.Helpers
{
    /// <summary>
    /// Exposes a statically created instance as a context.
    /// </summary>
    public class AppContext : Application
    {
        public AppContext()
        {
        }

        public static Context getContext()
        {
            return instance;
        }

        static AppContext instance = new AppContext();
    }
}
