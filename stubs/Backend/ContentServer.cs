// Stand-in of the app's content server. It builds its database from seed.sql and serves, on
// 127.0.0.1 only:
//   GET /version/latestv2  -> {"revision": N}, N = max(revision) of the version table
//   GET /publish/downloadv2 -> the database file
//   GET /uploaded/NAME      -> the file uploaded/NAME, 404 when there is none
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace Backend
{
    public sealed class ContentServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string folder = AppContext.BaseDirectory;

        /// <summary>
        /// Builds the database in a new temporary file and listens on the port, or on a free one
        /// when it is 0.
        /// </summary>
        public ContentServer(int port = 0)
        {
            DatabasePath = Path.Combine(Path.GetTempPath(), $"content-{Guid.NewGuid()}.sqlite");
            Execute(File.ReadAllText(Path.Combine(folder, "seed.sql")));
            Url = $"http://127.0.0.1:{(port == 0 ? FreePort() : port)}";
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public string Url { get; }

        /// <summary>
        /// A port of 127.0.0.1 that nothing listens on now.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public string DatabasePath { get; }

        /// <summary>
        /// How long each answer waits, to play a slow server.
        /// </summary>
        public TimeSpan Delay { get; set; }

        int requests;

        /// <summary>
        /// How many requests the server has taken so far.
        /// </summary>
        public int Requests => Volatile.Read(ref requests);

        /// <summary>
        /// Runs SQL on the served database, e.g. to publish a new revision.
        /// </summary>
        public object Execute(string sql)
        {
            using var db = new SqliteConnection($"Data Source={DatabasePath};Pooling=False");
            db.Open();
            using var command = db.CreateCommand();
            command.CommandText = sql;
            return command.ExecuteScalar();
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        async Task Answer(HttpListenerContext context)
        {
            var response = context.Response;
            Interlocked.Increment(ref requests);
            try
            {
                await Task.Delay(Delay);
                var path = context.Request.Url.AbsolutePath;
                byte[] body = null;
                if (path == "/version/latestv2")
                    body = Encoding.UTF8.GetBytes($"{{\"revision\": {Execute("SELECT max(revision) FROM version")}}}");
                else if (path == "/publish/downloadv2")
                    body = File.ReadAllBytes(DatabasePath);
                else if (path.StartsWith("/uploaded/") && File.Exists(Path.Combine(folder, "uploaded", path.Substring("/uploaded/".Length))))
                    body = File.ReadAllBytes(Path.Combine(folder, "uploaded", path.Substring("/uploaded/".Length)));
                response.StatusCode = body == null ? 404 : 200;
                body ??= Encoding.UTF8.GetBytes("Not found");
                response.ContentLength64 = body.Length;
                await response.OutputStream.WriteAsync(body);
                response.Close();
            }
            catch (Exception)
            {
                // The client went away, e.g. it cancelled a slow download.
                response.Abort();
            }
        }

        public void Dispose()
        {
            listener.Close();
            File.Delete(DatabasePath);
        }
    }
}
