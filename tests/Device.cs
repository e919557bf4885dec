using System;
using System.IO;
using Backend;
using StandIn;
using Xunit;

// The app keeps static state (services, language, download queue): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RadiologyMeasurements.Tests
{
    /// <summary>
    /// A phone with its own data folder, and the content server in-process on a free port.
    /// </summary>
    sealed class Device : IDisposable
    {
        readonly int port = ContentServer.FreePort();

        public Device(bool serverUp = true)
        {
            Environment.SetEnvironmentVariable("BACKEND_URL", $"http://127.0.0.1:{port}");
            Plugin.InAppBilling.CrossInAppBilling.Owned.Clear();
            if (serverUp)
                StartServer();
        }

        public ContentServer Server { get; private set; }

        public string Data { get; } = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid());

        public Phone Phone { get; private set; }

        public string Images => Path.Combine(Data, "files", "Download", "Images");

        public void StartServer() => Server = new ContentServer(port);

        /// <summary>
        /// Boots the app and returns its first screen at once.
        /// </summary>
        public string Launch()
        {
            Phone = Phone.Launch(typeof(App).Assembly, Data);
            return Phone.Screen();
        }

        /// <summary>
        /// Boots the app and returns the home screen, after a working sync.
        /// </summary>
        public string Home()
        {
            Launch();
            return Until("== HomeActivity ==");
        }

        /// <summary>
        /// The screen once the app is idle and shows the text, or after 15 seconds.
        /// </summary>
        public string Until(string text)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            var screen = Idle();
            while (!screen.Contains(text) && clock.Elapsed.TotalSeconds < 15)
                screen = Idle();
            return screen;
        }

        /// <summary>
        /// Runs a user's command and returns the screen once the app is idle.
        /// </summary>
        public string Do(Action<Phone> command)
        {
            command(Phone);
            return Idle();
        }

        public string Idle()
        {
            Phone.WaitIdle();
            var screen = Phone.Screen();
            Assert.Null(Phone.Crash);
            return screen;
        }

        /// <summary>
        /// The first value of a query on a database file.
        /// </summary>
        public static object Query(string database, string sql)
        {
            using var db = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={database};Pooling=False");
            db.Open();
            using var command = db.CreateCommand();
            command.CommandText = sql;
            return command.ExecuteScalar();
        }

        public void Dispose()
        {
            Phone?.Quit();
            Server?.Dispose();
        }
    }
}
