/*
 * Brings the local SQLite database up to the backend's latest revision and then queues missing
 * images. The sync command compares the local revision with the one the backend reports. It
 * downloads a replacement into a temporary file, prepares it through the data store and swaps it
 * in, moving the old file aside. Setting Skipped cancels the shared token source, which stops a
 * pending revision query or database download and keeps the existing database. Results reach the
 * rest of the app through NotifierHelper posts, and image downloads go to DownloadManagerHelper
 * with file names matched against the images folder.
 */
using Newtonsoft.Json;
using Plugin.DownloadManager;
using RadiologyMeasurements.Droid.Helpers;
using RadiologyMeasurements.Helpers;
using RadiologyMeasurements.Models;
using RadiologyMeasurements.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Command = Xamarin.Forms.Command;

namespace RadiologyMeasurements.ViewModels
{
    public class SynchronizationViewModel : BaseViewModel
    {
        /// <summary>
        /// One source for the view model's lifetime, shared by the revision query and the database
        /// download.
        /// </summary>
        public CancellationTokenSource tokenSource { get; set; } = new CancellationTokenSource(); 

        public RadiologyService RadiologyService
        {
            get { return ServiceLocator.Instance.Get<RadiologyService>(); }
        }

        public Command SynchronizeCommand { get; set; }

        private bool showSkip = true;
        public bool ShowSkip { get { return showSkip; } set { SetProperty(ref showSkip, value); } }

        private string loadingMessage = "";
        public string LoadingMessage { get { return loadingMessage; } set { SetProperty(ref loadingMessage, value); } }

        private bool skipped = false;
        private bool showDownloadInBG;

        public bool Skipped
        {
            get
            {
                return skipped;
            }
            set
            {
                SetProperty(ref skipped, value);
                // Runs on every assignment, even of false or an unchanged value, since it does not
                // depend on SetProperty's result.
                tokenSource.Cancel();
            }
        }

        public bool ShowDownloadInBG
        {
            get
            {
                return showDownloadInBG;
            }
            set
            {
                SetProperty(ref showDownloadInBG, value);
            }
        }

        public SynchronizationViewModel()
        {
            SynchronizeCommand = new Command(async () => await ExecuteSynchronizeCommand());
        }

        /// <summary>
        /// Resolves a relative upload path against the backend and returns only its last segment,
        /// e.g. "a/b.png" gives "b.png"; a path that cannot form a Uri gives null.
        /// </summary>
        private string GetImageName(string url)
        {
            try
            {
                var uri = new Uri(App.BackendUrl + "/uploaded/" + url);
                string filename = System.IO.Path.GetFileName(uri.AbsolutePath);
                return filename;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        private List<string> GetDownloadedImages()
        {
            var imagesFolderPath = FileAccessHelper.GetImagesFolder();
            var files = Directory.GetFiles(imagesFolderPath);



            // Returns bare file names, which match the names produced by the download path
            // callback in ExecuteSynchronizeCommand.
            return files.Select(x => new FileInfo(x).Name).ToList();
        }

        /// <summary>
        /// Signals that no local database exists; ExecuteSynchronizeCommand catches it to post the
        /// no-database notification.
        /// </summary>
        public class NoDBException : Exception
        {
            public NoDBException() { }
        }

        async Task ExecuteSynchronizeCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            ShowSkip = false;

            var translationService = ServiceLocator.Instance.Get<TranslationService>();
            LoadingMessage = translationService.t("SYNC_FIRST_SYNC");

            try
            {
                // Each file the download manager fetches is saved in the images folder under the
                // last segment of its URL, the same name GetImageToDownload compares against.
                CrossDownloadManager.Current.PathNameForDownloadedFile = file =>
                {
                    Uri uri = new Uri(file.Url);
                    string filename = System.IO.Path.GetFileName(uri.AbsolutePath);
                    string imagePath = FileAccessHelper.GetImageFullPath(filename);
                    return imagePath;
                };

                var sqliteFilePath = FileAccessHelper.GetLocalFilePath("xray.sqlite");
                // A missing database file marks a first sync, which sets the message and withholds
                // the skip option.
                var firstSync = !File.Exists(sqliteFilePath);
                LoadingMessage = translationService.t(firstSync ? "SYNC_FIRST_SYNC" : "SYNC_FOLLOWING_SYNC");

                var connectivityOK = true;
                try
                {
                    // If the connectivity query throws, connectivityOK stays true.
                    connectivityOK = Connectivity.NetworkAccess == NetworkAccess.Internet;
                }
                catch(Exception ex2)
                {
                }

                // Skip is offered only when a local database exists and the network is reachable;
                // e.g. a first install with internet still gets no skip button.
                ShowSkip = firstSync == false & connectivityOK;

                try
                {
                    var shouldDownloadLatestDb = true;

                    try

                    {
                        

                        if (File.Exists(sqliteFilePath))
                        {
                            // The remote request starts before the local checks so the two
                            // overlap; it is awaited only after the local revision has been read.
                            var remoteDbRevisionTask = getLatestVersionRevision();
                            var sqliteValid = await DataStore.CheckSqliteValid(sqliteFilePath);

                            var localDbRevision = await DataStore.GetVersionRevision(sqliteFilePath);
                            var remoteDbRevision = await remoteDbRevisionTask;

                            // Any difference triggers a download, e.g. local 41 against remote 42.
                            // If any step above throws, the flag stays true and a download is
                            // attempted.
                            shouldDownloadLatestDb = localDbRevision != remoteDbRevision;
                        }
                    }
                    catch (Exception ex1)
                    {

                    }

                    // Skipping with no local database ends in the no-database notification; with
                    // one, the sync stops here after queuing images.
                    if (Skipped)
                    {
                        if (!File.Exists(sqliteFilePath))
                        {
                            throw new NoDBException();
                        }

                        NotifierHelper.Post(NotifierHelper.POST_SKIPPED, "");
                        await DownloadMeasureImagesInBackground();
                        return;
                    }

                    if (shouldDownloadLatestDb)
                    {
                        // The download lands in a temporary file, and the data store's alter,
                        // deactivate and lock steps run on it there, so the live database is
                        // replaced only by a file that has gone through them.
                        var tmpSqliteFile = await RadiologyService.Download(tokenSource.Token);
                        ShowSkip = false;

                        var sqliteValid = await DataStore.CheckSqliteValid(tmpSqliteFile);
                        var sqliteAltered = await DataStore.AlterTable(tmpSqliteFile);
                        var sqliteDeactivated = await DataStore.DeactivateDeleted(tmpSqliteFile);
                        var locked = await DataStore.Lock(tmpSqliteFile);
                        

                        // File.Move fails when its target exists, so the current database is first
                        // moved to a uniquely named temporary backup.
                        if (File.Exists(sqliteFilePath))
                        {
                            var bkpPath = FileAccessHelper.GetTmpFilePath($"xray.{Guid.NewGuid().ToString()}.sqlite");
                            File.Move(sqliteFilePath, bkpPath); 
                        }

                        File.Move(tmpSqliteFile, sqliteFilePath);
                    }
                }
                catch (Exception ex)
                {
                }

                // Reached after a failed or cancelled download as well; an existing older database
                // still lets the sync go on to the images.
                if (!File.Exists(sqliteFilePath))
                {
                    throw new NoDBException();
                }

                await DownloadMeasureImagesInBackground();
            }
            catch(NoDBException ex)
            {
                NotifierHelper.Post(NotifierHelper.POST_NO_DB_EXCEPTION, "");
                return;
            }
            catch (Exception ex)
            {

            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task DownloadMeasureImagesInBackground()
        {
            var images = await GetImageToDownload();

            ShowDownloadInBG = false;

            await DownloadManagerHelper.DownloadAllImages(images, false);
        }

        private async Task<List<IImage>> GetImageToDownload()
        {
            var downloadedImages = GetDownloadedImages();
            var images = await DataStore.GetCategoryImages();
            // Non-blank catalogue names minus the files already on disk, with duplicates removed
            // by Except; e.g. rows a.png, b.png and an empty name, with a.png on disk, leave
            // b.png.
            var toDownload = images.Select(x => x.Filename).Where(x => !String.IsNullOrWhiteSpace(x)).Except(downloadedImages).ToList();
            var filenameToDownload = images.Where(x => toDownload.Contains(x.Filename)).Select(x => x.Filename).ToList();
            // Each catalogue row whose name is still missing becomes an Image carrying its MD5, so
            // two rows with the same name yield two entries.
            var imagesTmp = images.Where(x => filenameToDownload.Contains(x.Filename)).Select(x => new Image(x.Filename, x.MD5)).ToList<IImage>();
            return imagesTmp;
        }

        private Task<long> getLatestVersionRevision()
        {
            // The tick-count query keeps each request URL distinct, as in the database download.
            string url = $"{App.BackendUrl}/version/latestv2?{DateTime.Now.Ticks}";
            var tcs = new TaskCompletionSource<long>();
            WebClient client = new WebClient();

            var registration = tokenSource.Token.Register(client.CancelAsync);

            client.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            client.Headers.Add("Cache-Control", "no-cache");

            client.DownloadDataCompleted += (s, e) =>
            {
                try
                {

                    if (e.Cancelled)
                    {
                        // A cancellation from the Skipped setter faults the task with this message
                        // instead of returning a revision.
                        tcs.SetException(new Exception("Cancelled by user"));
                        return;
                    }
                    else
                    if (e.Error != null)
                    {
                        tcs.SetException(e.Error);
                    }
                    else
                    {
                        var bytes = e.Result;
                        var latest = Encoding.UTF8.GetString(e.Result);

                        // Expects a JSON object with a "revision" key. Json.NET reads whole
                        // numbers into object as long, which the as-cast relies on. A missing key
                        // throws, and a non-integer value leaves null so .Value throws; either way
                        // the task faults.
                        var revision = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(latest);
                        long? revisionLong = revision["revision"] as long?;

                        tcs.SetResult(revisionLong.Value);
                    }
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
                finally
                {
                    registration.Dispose();
                    client.Dispose();
                }
            };

            client.DownloadDataAsync(new Uri(url));

            return tcs.Task;
        }
    }
}
