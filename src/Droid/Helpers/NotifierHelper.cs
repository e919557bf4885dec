/*
 * Wraps in-process broadcasts between parts of the app. Post sends an intent whose action is a
 * fixed prefix plus the given key, with the value under the "filename" extra. Sub registers a
 * receiver for the same prefixed action and returns it; that receiver must later be passed to
 * Unregister to stop delivery.
 */
using System;
using Android.App;
using Android.Content;
using AndroidX.LocalBroadcastManager.Content;

namespace RadiologyMeasurements.Droid.Helpers
{
    public class NotifierHelper
    {
        private static string Namespace = "fr.valdetix.radiologymeasurements.RadiologyMeasurements.";

        public static string POST_IMAGE_COMPLETED = "ImageCompleted";
        public static string POST_IMAGE_FAILED = "ImageFailed";
        public static string POST_EMPTY_QUEUE = "EmptyQueue";
        public static string POST_NO_DB_EXCEPTION = "NoDatabaseException";
        public static string POST_SKIPPED = "Skipped";

        public static void Post(string key, string value)
        {
            // Example: Post(POST_IMAGE_COMPLETED, "a.jpg") reaches each receiver subscribed with
            // POST_IMAGE_COMPLETED, which reads "a.jpg" from the "filename" extra; other notices
            // send their value under that same extra.
            Intent intent = new Intent(Namespace+key);
            intent.PutExtra("filename", value);
            var context = Application.Context;
            LocalBroadcastManager manager = LocalBroadcastManager.GetInstance(context);
            manager.SendBroadcast(intent);
        }
        public static BroadcastReceiver Sub(string key, Action<Intent> action)
        {
            var broadcastReceiver = new MyBroadcastReceiver(intent =>
            {
                action(intent);
            });
            var context = Application.Context;
            LocalBroadcastManager manager = LocalBroadcastManager.GetInstance(context);
            manager.RegisterReceiver(broadcastReceiver, new IntentFilter(Namespace + key));

            return broadcastReceiver;
        }

        public static void Unregister(BroadcastReceiver broadcastReceiver)
        {
            var context = Application.Context;
            LocalBroadcastManager manager = LocalBroadcastManager.GetInstance(context);
            manager.UnregisterReceiver(broadcastReceiver);
        }
    }

    /// <summary>
    /// Adapts a delegate to the BroadcastReceiver callback so Sub can register plain actions.
    /// </summary>
    public class MyBroadcastReceiver : BroadcastReceiver
    {
        private Action<Intent> Action { get; set; }

        public MyBroadcastReceiver(Action<Intent> action)
        {
            Action = action;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            Action(intent);
        }
    }
}
