// Stand-in of Android.Content, Android.OS, Android.Net, Android.Preferences and their neighbours:
// contexts, intents, bundles, broadcasts, preferences and storage, kept under the phone's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content.Res;
using Android.Views;
using Android.Views.InputMethods;
using StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string InputMethodService = "input_method";

        public virtual AssetManager Assets => new AssetManager(Path.Combine(Phone.Current.AppFolder, "Assets"));

        public virtual Java.IO.File CacheDir => Phone.Current.DataDir("cache");

        public virtual string PackageName => Phone.Current.PackageName;

        public virtual Java.IO.File GetExternalFilesDir(string type) => Phone.Current.DataDir(Path.Combine("files", type));

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            if (name == LayoutInflaterService)
                return new LayoutInflater(this);
            if (name == InputMethodService)
                return new InputMethodManager();
            // This stub gives a service only for the layout inflater and input method names, and
            // null for any other name, where Android returns many other system services.
            return null;
        }

        public virtual void StartActivity(Intent intent)
        {
            Phone.Current.StartActivity(intent);
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        public ContextWrapper(IntPtr handle, Runtime.JniHandleOwnership transfer)
        {
        }

        /// <summary>
        /// This stub always returns the application's context, while Android returns the context
        /// this wrapper was built around.
        /// </summary>
        public Context BaseContext => Android.App.Application.Context;
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTask = 0x8000,
        NewDocument = 0x80000,
        MultipleTask = 0x8000000,
        NewTask = 0x10000000,
        NoHistory = 0x40000000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action, Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public string Type { get; private set; }
        /// <summary>
        /// The activity class to start; null for an intent that another app answers.
        /// </summary>
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, Intent value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value as string : null;

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
        }

        public override string ToString()
        {
            var parts = new List<string> { Action };
            if (Data != null) parts.Add(Data.ToString());
            if (Type != null) parts.Add(Type);
            foreach (var extra in extras)
            {
                var value = extra.Value is string[] values ? string.Join(", ", values) : extra.Value is Intent inner ? "(" + inner + ")" : extra.Value;
                parts.Add(extra.Key.Split('.').Last() + "=" + value);
            }
            return string.Join(" ", parts);
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        public string Action { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class ActivityNotFoundException : Exception
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public interface ISharedPreferences : Runtime.IJavaObject
    {
        bool GetBoolean(string key, bool defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
    }

    /// <summary>
    /// Preferences kept as a JSON file of strings under the phone's data folder.
    /// </summary>
    class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly object sync = new object();
        readonly string path;
        readonly Dictionary<string, string> pending = new Dictionary<string, string>();

        public SharedPreferences(string path)
        {
            this.path = path;
        }

        Dictionary<string, string> Read()
        {
            return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        /// <summary>
        /// Booleans are kept as the strings True and False. So this stub reads a value put with
        /// PutString if it parses (else FormatException), and GetString returns one put with
        /// PutBoolean; Android throws ClassCastException when the stored type differs.
        /// </summary>
        public bool GetBoolean(string key, bool defValue)
        {
            var value = GetString(key, null);
            return value == null ? defValue : bool.Parse(value);
        }

        public string GetString(string key, string defValue)
        {
            lock (sync)
                return Read().TryGetValue(key, out var value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit() => new SharedPreferences(path);

        public ISharedPreferencesEditor PutBoolean(string key, bool value) => PutString(key, value.ToString());

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            pending[key] = value;
            return this;
        }

        /// <summary>
        /// This stub writes the file at once, under a lock shared by all instances, while Android's
        /// Apply updates memory at once and writes to disk in the background.
        /// </summary>
        public void Apply()
        {
            lock (sync)
            {
                var values = Read();
                foreach (var change in pending)
                {
                    if (change.Value == null) values.Remove(change.Key);
                    else values[change.Key] = change.Value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(values));
            }
        }
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        readonly string folder;

        internal AssetManager(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// Throws FileNotFoundException for a missing asset, as Android's Java.IO does.
        /// </summary>
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(folder, fileName));
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context)
        {
            return new Android.Content.SharedPreferences(Path.Combine(Phone.Current.DataFolder, "shared_prefs", context.PackageName + "_preferences.json"));
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android.OS
{
    public interface IBinder : Runtime.IJavaObject
    {
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static Bundle Empty { get; } = new Bundle();

        public void PutBoolean(string key, bool value) => values[key] = value;
        public void PutLong(string key, long value) => values[key] = value;
        public void PutString(string key, string value) => values[key] = value;

        /// <summary>
        /// In this stub, a stored value of another type makes these casts throw
        /// InvalidCastException, while Android logs a warning and returns the default (false, 0 or
        /// null).
        /// </summary>
        public bool GetBoolean(string key) => values.TryGetValue(key, out var value) && (bool)value;
        public long GetLong(string key) => values.TryGetValue(key, out var value) ? (long)value : 0L;
        public string GetString(string key) => values.TryGetValue(key, out var value) ? (string)value : null;
    }

    public enum BuildVersionCodes
    {
        N = 24,
        P = 28,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// This stub always reports API level 28, while Android reports the device's own level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string Authority = "media";
    }
}
