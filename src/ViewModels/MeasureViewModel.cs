/*
 * Loads one measure and its items for display and caches item images in local storage. The load
 * command reads the measure by id and keeps every non-image item plus each image item that has
 * data. It then raises change events for both properties by hand. DownloadImage works on its own
 * and reports, through a bool task, whether that call found or stored the image.
 */
using System;
using System.Collections.Generic;
using RadiologyMeasurements.Helpers;
using System.Threading.Tasks;
using RadiologyMeasurements.Models;
using System.Linq;
using Xamarin.Forms;
using System.Net;

namespace RadiologyMeasurements.ViewModels
{
    public class MeasureViewModel : BaseViewModel
    {
        public Category Parent { get; set; }
        public Measure Measure { get; set; }
        public Command LoadItemsCommand { get; set; }

        public List<MeasureItem> MeasureItems { get; set; } = new List<MeasureItem>();

        public MeasureViewModel(long? measureId, bool man, bool woman, bool child)
        {
            LoadItemsCommand = new Command(async () => await ExecuteLoadMeasureCommand(measureId, man, woman, child));
        }

        /// <summary>
        /// The local name is the last segment of the URL path, e.g. /uploaded/x/knee.png becomes
        /// knee.png, so images with the same file name share one cache file. An invalid mi.Data
        /// makes the Uri constructor throw straight to the caller, not inside the task.
        /// </summary>
        public Task<bool> DownloadImage(MeasureItem mi)
        {
            var tcs = new TaskCompletionSource<bool>();
            var uri = new Uri(mi.Data);
            string filename = System.IO.Path.GetFileName(uri.AbsolutePath);
            string path = RadiologyMeasurements.Droid.Helpers.FileAccessHelper.GetLocalFilePath(filename);

            if (System.IO.File.Exists(path))
            {
                tcs.SetResult(true);
            }
            else
            {
                WebClient webClient = new WebClient();
                webClient.DownloadDataCompleted += (s, e) =>
                {
                    webClient.Dispose();
                    if (e.Error != null || e.Cancelled)
                    {
                        tcs.SetResult(false);
                        return;
                    }

                    var bytes = e.Result;
                    // Another download may have written the same file in the meantime; that case
                    // reports false and keeps the existing file.
                    if (System.IO.File.Exists(path))
                    {
                        tcs.SetResult(false);
                        return;
                    }

                    try
                    {
                        System.IO.File.WriteAllBytes(path, bytes);
                    }
                    catch (Exception)
                    {
                        // Storage full or the file locked: the image is not stored.
                        tcs.SetResult(false);
                        return;
                    }
                    tcs.SetResult(true);
                };

                var imageUri = new Uri(mi.Data);
                webClient.DownloadDataAsync(imageUri);
            }

            return tcs.Task;
        }

        

        async Task ExecuteLoadMeasureCommand(long? measureId, bool man, bool woman, bool child)
        {

            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // A null id makes .Value throw here, before MeasureItems is touched.
                Measure = await DataStore.GetMeasuresByIdAsync(measureId.Value);

                MeasureItems = new List<MeasureItem>();
                var measureItems = await DataStore.GetMeasureItemsAsync(measureId, man, woman, child);
                // Image items with blank Data are dropped; items of every other type are kept
                // whatever their Data holds.
                var show = measureItems.Where(x => x.Type != ItemType.Image || !string.IsNullOrWhiteSpace(x.Data));
                MeasureItems.AddRange(show);

                // Measure and MeasureItems are auto-properties that raise nothing themselves, so
                // bindings learn of the new values only through these calls.
                OnPropertyChanged("Measure");
                OnPropertyChanged("MeasureItems");

            }
            catch (Exception ex)
            {

            }
            finally
            {
                IsBusy = false;
            }
        }

    }
}
