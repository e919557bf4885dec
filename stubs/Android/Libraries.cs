// Stand-ins of the outside libraries the app calls, each a plain working replacement of the
// members called: Plugin.CurrentActivity, Plugin.Settings, Plugin.DownloadManager,
// Plugin.InAppBilling (a store that takes no payment), FFImageLoading, Mono.Data.Sqlite (over
// Microsoft.Data.Sqlite), AndroidX's LocalBroadcastManager and the Android halves of
// Xamarin.Forms and Xamarin.Essentials.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using StandIn;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }
        }
    }
}

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    /// <summary>
    /// Values kept in the default SharedPreferences, as the plugin does on Android.
    /// </summary>
    public static class CrossSettings
    {
        public static Abstractions.ISettings Current { get; } = new SettingsImplementation();

        class SettingsImplementation : Abstractions.ISettings
        {
            static ISharedPreferences Preferences => Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Application.Context);

            /// <summary>
            /// The fileName argument is ignored by both methods here, so every key lands in the
            /// default SharedPreferences. The plugin keeps keys given a file name in a preferences
            /// file of that name.
            /// </summary>
            public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Preferences.GetString(key, defaultValue);

            public bool AddOrUpdateValue(string key, string value, string fileName = null)
            {
                Preferences.Edit().PutString(key, value).Apply();
                return true;
            }
        }
    }
}

namespace Plugin.DownloadManager.Abstractions
{
    public interface IDownloadFile
    {
        string Url { get; }
    }

    public interface IDownloadManager
    {
        Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }
    }
}

namespace Plugin.DownloadManager
{
    public static class CrossDownloadManager
    {
        public static Abstractions.IDownloadManager Current { get; } = new DownloadManagerImplementation();

        class DownloadManagerImplementation : Abstractions.IDownloadManager
        {
            public Func<Abstractions.IDownloadFile, string> PathNameForDownloadedFile { get; set; }
        }
    }
}

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
    }

    public enum PurchaseState
    {
        Purchased,
    }

    public enum PurchaseError
    {
        BillingUnavailable,
        DeveloperError,
        ItemUnavailable,
        GeneralError,
        UserCancelled,
        AppStoreUnavailable,
        PaymentNotAllowed,
        PaymentInvalid,
        InvalidProduct,
        ProductRequestFailed,
        RestoreFailed,
        ServiceUnavailable,
        AlreadyOwned,
        NotOwned,
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message) : base(message)
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string TransactionIdentifier { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
    }

    public interface IInAppBilling
    {
        bool InTestingMode { get; set; }
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null);
        Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier);
        Task<bool> ConsumePurchaseAsync(string productId, string transactionIdentifier);
    }

    /// <summary>
    /// A store that takes no payment: it lists the asked products, reports only the purchases that a
    /// test has marked owned, and refuses every purchase.
    /// </summary>
    public static class CrossInAppBilling
    {
        /// <summary>
        /// Products owned by the user; only a test's own call adds to it.
        /// </summary>
        internal static readonly HashSet<string> Owned = new HashSet<string>();

        public static bool IsSupported => true;

        public static IInAppBilling Current { get; } = new InAppBillingImplementation();

        class InAppBillingImplementation : IInAppBilling
        {
            public bool InTestingMode { get; set; }

            public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

            public Task DisconnectAsync() => Task.CompletedTask;

            /// <summary>
            /// Every asked id comes back as a product with only its id set, whether the store knows
            /// it or not. The plugin returns just the products the store finds, with their details.
            /// </summary>
            public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
                Task.FromResult(productIds.Select(id => new InAppBillingProduct { ProductId = id }));

            public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
            {
                lock (Owned)
                    return Task.FromResult<IEnumerable<InAppBillingPurchase>>(Owned.Select(id => new InAppBillingPurchase { ProductId = id, State = PurchaseState.Purchased }).ToList());
            }

            public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null) =>
                Task.FromException<InAppBillingPurchase>(new InAppBillingPurchaseException(PurchaseError.BillingUnavailable, "The store takes no payment"));

            /// <summary>
            /// Every id is reported as not finalized; the plugin acknowledges the purchases with
            /// Google Play.
            /// </summary>
            public Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier) =>
                Task.FromResult(transactionIdentifier.Select(id => (id, false)));

            public Task<bool> ConsumePurchaseAsync(string productId, string transactionIdentifier)
            {
                lock (Owned)
                    return Task.FromResult(Owned.Remove(productId));
            }
        }
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public Work.TaskParameter LoadFile(string filepath) => new Work.TaskParameter(filepath);
    }
}

namespace FFImageLoading.Work
{
    public class TaskParameter
    {
        readonly string path;

        internal TaskParameter(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The file is decoded at once on the calling thread, with no cache or placeholder.
        /// FFImageLoading loads images in the background and sets them later.
        /// </summary>
        public void Into(Android.Widget.ImageView imageView) => imageView.SetImageBitmap(Android.Graphics.BitmapFactory.DecodeFile(path));
    }
}

namespace Mono.Data.Sqlite
{
    /// <summary>
    /// Mono's provider keeps no connection pool: closing a connection releases its file.
    /// </summary>
    public class SqliteConnection : Microsoft.Data.Sqlite.SqliteConnection
    {
        public SqliteConnection(string connectionString) : base(connectionString + ";Pooling=False")
        {
        }
    }

    public class SqliteParameter : Microsoft.Data.Sqlite.SqliteParameter
    {
        public SqliteParameter(string parameterName, object value) : base(parameterName, value)
        {
        }
    }
}

namespace AndroidX.LocalBroadcastManager.Content
{
    /// <summary>
    /// Delivers a sent intent on the UI thread to the receivers registered for its action that are
    /// still registered then.
    /// </summary>
    public class LocalBroadcastManager : Java.Lang.Object
    {
        readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();

        internal LocalBroadcastManager()
        {
        }

        public static LocalBroadcastManager GetInstance(Context context) => Phone.Current.Broadcasts;

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
                receivers.Add((receiver, filter));
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
                receivers.RemoveAll(r => r.Receiver == receiver);
        }

        public bool SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            // Only the filter's single Action is compared with the intent's. Android's
            // IntentFilter matching also weighs categories, data and filters holding several
            // actions.
            lock (receivers)
                targets = receivers.Where(r => r.Filter.Action == intent.Action).Select(r => r.Receiver).ToList();
            Phone.Current.Post(() =>
            {
                foreach (var receiver in targets)
                {
                    bool registered;
                    lock (receivers)
                        registered = receivers.Any(r => r.Receiver == receiver);
                    if (registered)
                        receiver.OnReceive(Application.Context, intent);
                }
            });
            return targets.Count > 0;
        }
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            // Both arguments are ignored and the idiom is always Phone; Xamarin.Forms derives it
            // from the screen size.
            Device.SetIdiom(TargetIdiom.Phone);
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Context AppContext => Application.Context;

        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            // CurrentActivity stays the activity given here; Xamarin.Essentials follows later
            // activities through lifecycle callbacks.
            CurrentActivity = activity;
        }
    }
}
