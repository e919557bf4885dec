/*
 * Runs image downloads, one request per file, and tracks the files in flight in a shared set.
 * StartDownload marks the file queued, adds it to the set and fetches its bytes asynchronously. On
 * completion it checks the MD5 and the target path, writes the file to the images folder, removes
 * the file from the set, then reports the final status through the file's PropertyChanged event.
 * The returned task yields true only when the file was written. CancelAll trips each file's token,
 * which aborts its request, and empties the set.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using RadiologyMeasurements.Helpers;
using RadiologyMeasurements.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RadiologyMeasurements.Droid.Helpers
{
    public class DownloadManager
    {
        /// <summary>
        /// One shared instance, so every caller sees the same set of files in flight.
        /// </summary>
        private static DownloadManager _Instance = new DownloadManager();
        public static DownloadManager Instance
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// The downloads in flight, each removed by itself when it ends.
        /// </summary>
        public ConcurrentDictionary<FileToDownload, bool> Queue { get; private set; } = new ConcurrentDictionary<FileToDownload, bool>();
        private DownloadManager()
        {

        }

        private void EnQueue(FileToDownload fileToDownload)
        {
            // FileToDownload keeps the default reference equality, so the same object added twice
            // stays a single entry, while two objects for one filename make two entries.
            Queue.TryAdd(fileToDownload, true);
        }

        private void Unqueue(FileToDownload fileToDownload)
        {
            Queue.TryRemove(fileToDownload, out _);
        }

        public void CancelAll()
        {
            // Each Cancel trips the token registration made in StartDownload, which calls
            // CancelAsync on that file's client.
            foreach (var file in Queue.Keys)
            {
                file.Cancel();
            }

            Queue.Clear();
        }

        public Task<bool> StartDownload(FileToDownload fileToDownload)
        {
            fileToDownload.Status = DownloadFileStatus.QUEUED;
            var url = fileToDownload.Url;
            EnQueue(fileToDownload);
            var tcs = new TaskCompletionSource<bool>();
            var webClient = new WebClient();
            // Cancelling the file's token, for instance through CancelAll, aborts the request in
            // progress.
            var registration = fileToDownload.Token.Register(() => webClient.CancelAsync());
            webClient.DownloadDataCompleted += (s, e) =>
            {
                // The request has ended, whatever its outcome: the client and the registration go.
                registration.Dispose();
                webClient.Dispose();
                if (e.Cancelled) return;
                if (e.Error != null)
                {
                    tcs.SetResult(false);
                    // Unqueue comes before the notification because handlers may read Queue.Count
                    // to decide how many new downloads to start, so the slot must already be free.
                    Unqueue(fileToDownload);
                    fileToDownload.NotifyPropertyChanged(DownloadFileStatus.FAILED);
                    return;
                }
                var data = e.Result;
                var md5 = MD5Helper.CalculateMD5(data);
                // The digests are compared as strings with case-sensitive equality, so the
                // expected MD5 must match the helper's output exactly, letter case included.
                if (md5 == fileToDownload.MD5)
                {
                    var root = FileAccessHelper.GetImagesFolder();
                    var path = Path.Combine(root, fileToDownload.Filename);
                    // Rejects filenames that resolve outside the folder, such as "../x.jpg" or a
                    // rooted path, which Path.Combine would otherwise follow.
                    if (!IsInsideFolder(root, path))
                    {
                        tcs.SetResult(false);
                        Unqueue(fileToDownload);
                        fileToDownload.NotifyPropertyChanged(DownloadFileStatus.FAILED);
                        return;
                    }
                    File.WriteAllBytes(path, data);
                    tcs.SetResult(true);
                    Unqueue(fileToDownload);
                    fileToDownload.NotifyPropertyChanged(DownloadFileStatus.COMPLETED);
                    return;
                }
                // On checksum mismatch the file leaves the queue as failed.
                tcs.SetResult(false);
                Unqueue(fileToDownload);
                fileToDownload.NotifyPropertyChanged(DownloadFileStatus.FAILED);
            };
            var uri = new Uri(url);
            webClient.DownloadDataAsync(uri, fileToDownload.Token);
            return tcs.Task;
        }

        public enum DownloadFileStatus
        {
            NONE,
            QUEUED,
            COMPLETED,
            FAILED
        };

        public class FileToDownload
        {
            public string Filename { get; set; }
            public string Url { get; set; }
            public string MD5 { get; set; }
            public DownloadFileStatus Status { get; set; }

            public delegate void PropertyChangedDelegate(FileToDownload file);
            public event PropertyChangedDelegate PropertyChanged;

            public CancellationTokenSource TokenSource { get; private set; }
            public CancellationToken Token { get; private set; }
            /// <summary>
            /// A new file starts at NONE with its own token source, whose token StartDownload
            /// registers for cancellation.
            /// </summary>
            public FileToDownload()
            {
                Status = DownloadFileStatus.NONE;
                TokenSource = new CancellationTokenSource();
                Token = TokenSource.Token;
            }

            /// <summary>
            /// The status is set before the event is raised, so handlers read the final state from
            /// the file passed to them.
            /// </summary>
            public void NotifyPropertyChanged(DownloadFileStatus status)
            {
                Status = status;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this);
                }
            }

            public void Cancel()
            {
                this.TokenSource.Cancel();
            }
        }
        private static string GetImageName(string url)
        {
            try
            {
                var uri = new Uri(App.BackendUrl + "/uploaded/" + url);
                var filename = Path.GetFileName(uri.AbsolutePath);
                return filename;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // Example: folder "/d/Images" becomes "/d/Images/". "/d/Images/a.jpg" passes, while
            // "/d/Images/../a.jpg" resolves to "/d/a.jpg" and fails. The added separator also
            // stops "/d/ImagesOld/a.jpg" from matching, and the ordinal comparison keeps case
            // significant.
            var fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullFolder, StringComparison.Ordinal);
        }
    }
}
