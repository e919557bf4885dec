/*
 * Downloads missing images with at most four in flight at once. A full scan lists server images
 * absent from the images folder and pushes them on a stack. QueueMaxFiles pops enough files to
 * fill the free slots in DownloadManager's set, and each file's status handler records failures,
 * posts completions and tops the queue up again. When topping up leaves nothing in flight, an
 * empty-queue notice is posted and a new scan begins, so the cycle ends only when a scan finds
 * nothing to fetch.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android;
using RadiologyMeasurements.Models;
using RadiologyMeasurements.Service;

namespace RadiologyMeasurements.Droid.Helpers
{
    public class DownloadManagerHelper
    {
        /// <summary>
        /// Files whose download failed in this run; the full scan leaves them out, so a file that
        /// keeps failing is not fetched again and again.
        /// </summary>
        static readonly ConcurrentBag<string> failedFiles = new ConcurrentBag<string>();

        internal static Task<bool> DownloadAllImages(List<IImage> toDownload, bool addBaseUrl = false)
        {
            // All handlers of this batch share the stack; pushing the list makes its last item pop
            // first.
            var stack = new ConcurrentStack<IImage>(toDownload);
            var tcs = new TaskCompletionSource<bool>();
            QueueMaxFiles(stack);
            return tcs.Task;
        }

        private static async void QueueMaxFiles(ConcurrentStack<IImage> stack)
        {
            int MAX_QUEUESIZE = 4;
            DownloadManager manager = DownloadManager.Instance;
            int queueCount = manager.Queue.Count;

            // Example: with one download already in flight the loop pops three files; with four or
            // more in flight it pops none.
            for (int i = 0; i < MAX_QUEUESIZE - queueCount; i++)
            {
                QueueNextFile(stack);
            }

            // StartDownload adds to the set synchronously, so this count already includes the
            // files just started.
            queueCount = manager.Queue.Count;
            // An empty queue after topping up means nothing remains; the helper announces it and
            // restarts a full scan for missing images that have not failed.
            if (queueCount == 0)
            {
                NotifierHelper.Post(NotifierHelper.POST_EMPTY_QUEUE, "");
                DownloadAllImages();
            }
        }
        private static void QueueNextFile(ConcurrentStack<IImage> stack, List<string> cancelFiles = null, bool addBaseUrl = false)
        {
            if (stack.Count == 0)
            {
                return;
            }
            // Two callers can pass the count check together, so the one whose TryPop fails stops.
            if (!stack.TryPop(out IImage item))
            {
                return;
            }

            DownloadManager manager = DownloadManager.Instance;

            // The URL is built from the backend address and the filename; the MD5 comes from the
            // server record and is checked after download.
            DownloadManager.FileToDownload file = new DownloadManager.FileToDownload
            {
                Filename = item.Filename,
                Url = App.BackendUrl + "/uploaded/" + item.Filename,
                MD5 = item.MD5
            };

            file.PropertyChanged += (DownloadManager.FileToDownload f) =>
            {
                if (f.Status == DownloadManager.DownloadFileStatus.COMPLETED)
                {
                    NotifierHelper.Post(NotifierHelper.POST_IMAGE_COMPLETED, f.Filename);
                }
                else if (f.Status == DownloadManager.DownloadFileStatus.FAILED)
                {
                    failedFiles.Add(f.Filename);
                }
                // Each finished file, whether completed or failed, frees one slot and triggers
                // another top-up from the same stack.
                QueueMaxFiles(stack);
            };
            manager.StartDownload(file);
        }

        public static void CancelAll()
        {
            DownloadManager manager = DownloadManager.Instance;
            manager.CancelAll();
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

        public async static Task<bool> DownloadAllImages()
        {
            var files = await GetAllImageToDownload();

            // An empty result starts nothing and posts nothing more, which ends the scan cycle.
            if (files.Count > 0)
            {
                DownloadManagerHelper.DownloadAllImages(files, true);
            }
            return true;
        }

        /// <summary>
        /// Lists server images whose filenames are not already present in the Images folder; blank
        /// filenames and files that failed in this run are skipped.
        /// </summary>
        private async static Task<List<IImage>> GetAllImageToDownload()
        {
            CloudDataStore service = RadiologyMeasurements.Helpers.ServiceLocator.Instance.Get<CloudDataStore>();
            var downloadedImages = GetDownloadedImages();
            var allImages = await service.GetAllImages();
            var toDownload = allImages
                .Where(x => !string.IsNullOrWhiteSpace(x.Filename))
                .Select(x => x.Filename)
                .Except(downloadedImages)
                .Except(failedFiles)
                .ToList();
            // Except also drops duplicates, but this filter runs over the server records, so two
            // records sharing one filename both come back.
            var filenameToDownload = allImages.Where(x => toDownload.Contains(x.Filename)).ToList();
            // Each kept record is copied into a new Image carrying only its Filename and MD5.
            var images = allImages.Where(x => filenameToDownload.Contains(x)).Select<IImage, IImage>(x => new RadiologyMeasurements.Models.Image() { Filename = x.Filename, MD5 = x.MD5 }).ToList();
            return images;
        }

        private static List<String> GetDownloadedImages()
        {
            var folder = FileAccessHelper.GetImagesFolder();
            var files = Directory.GetFiles(folder);
            // Only names are compared, so any file already in the folder under a server filename
            // counts as downloaded.
            var filenames = files.Select(x => new FileInfo(x).Name).ToList();
            return filenames;
        }
    }
}
