/*
 * Application subclass that initializes Xamarin.Forms at startup and registers itself for activity
 * lifecycle callbacks.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;

namespace RadiologyMeasurements.Droid
{
    [Application]
    public class MainApplication : global::Android.App.Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// This is the handle-and-ownership constructor that Xamarin.Android uses when it creates
        /// the managed peer for the Java application object.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // The registration comes before Forms.Init, so the callbacks are in place before any
            // activity is created.
            RegisterActivityLifecycleCallbacks(this);
            Xamarin.Forms.Forms.Init(this, Bundle.Empty);
            var currentDevice = Xamarin.Forms.Device.Idiom;
            Console.WriteLine("test");
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            UnregisterActivityLifecycleCallbacks(this);
        }

        /// <summary>
        /// The created, started and resumed callbacks each store the activity in
        /// CrossCurrentActivity, so the plugin points at the activity that most recently reached
        /// one of those states. The remaining callbacks do nothing.
        /// </summary>
        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
            return;
        }

        public void OnActivityPaused(Activity activity)
        {
            return;
        }

        public void OnActivityResumed(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
            return;
        }

        public void OnActivityStarted(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {
            return;
        }
    }
}
