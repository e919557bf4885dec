/*
 * Opens the Patellar height measure from the home screen and checks its item rows, the zoom screen
 * that an image row leads to, and the references menu. It then calls DownloadManager directly to
 * see when a downloaded image is accepted or refused. The opening helper expects the device to be
 * on the root list already.
 */
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using AndroidX.LocalBroadcastManager.Content;
using RadiologyMeasurements.Droid.Helpers;
using Xunit;

namespace RadiologyMeasurements.Tests
{
    /// <summary>
    /// The measure page, its image zoom and the references, and the image download they rest on.
    /// </summary>
    public class MeasureTests
    {
        /// <summary>
        /// Row 0 of the root list is Knee and row 0 of the Knee page is Patellar height, so two
        /// taps reach the measure page.
        /// </summary>
        static string OpenPatellarHeight(Device device)
        {
            device.Do(p => p.Item("listView", 0));
            return device.Do(p => p.Item("listView", 0));
        }

        [Fact]
        public void AMeasurePageShowsItsItemsAndDownloadsAMissingImage()
        {
            using var device = new Device();
            device.Home();
            // Deleting the image after the first sync makes the page fetch it again; Until waits
            // for the image row to be filled in.
            File.Delete(Path.Combine(device.Images, "patella.png"));

            OpenPatellarHeight(device);
            var page = device.Until("[3] imageView: image 80x40");
            Assert.Contains("textViewTitle: Patellar height", page);
            Assert.Contains("  [0] text: Definition\n" +
                "  [1] text: Patellar tendon length over patellar length. / Normal: 0.8 to 1.2\n" +
                "  [2] text: Insall-Salvati = TL / PL\n" +
                "  [3] imageView: image 80x40", page);
            Assert.Contains("menu: References", page);

            // Once the page is gone, nothing of it waits for finished images.
            device.Do(p => p.Back());
            // SendBroadcast returns false when no receiver matches, so the page must have
            // unregistered its ImageCompleted receiver on leaving.
            Assert.False(LocalBroadcastManager.GetInstance(null).SendBroadcast(new Intent("fr.valdetix.radiologymeasurements.RadiologyMeasurements.ImageCompleted")));
        }

        [Fact]
        public void TappingAnImageZoomsItAndBackReturnsToTheMeasure()
        {
            using var device = new Device();
            device.Home();
            OpenPatellarHeight(device);

            var zoom = device.Do(p => p.Item("mesure_list_items", 3));
            Assert.Contains("== ZoomActivity ==", zoom);
            Assert.Contains("photo_view: image 80x40", zoom);

            var back = device.Do(p => p.Back());
            // The measure page is shown inside HomeActivity, so Back from the zoom lands there
            // with the image row intact.
            Assert.Contains("== HomeActivity ==", back);
            Assert.Contains("[3] imageView: image 80x40", back);
        }

        [Fact]
        public void ReferencesListOneRowPerLineWithNumberedLinesSplit()
        {
            using var device = new Device();
            device.Home();
            OpenPatellarHeight(device);

            var references = device.Do(p => p.Menu("References"));
            Assert.Contains("textViewTitle: References", references);
            // A numbered reference line is split into its number in RefTxt and its text in
            // LabelTxt; a line without a number still gets its own LabelTxt row.
            Assert.Contains("[0] RefTxt: 1. | LabelTxt: Insall J, Salvati E. Patella position in the normal knee joint. Radiology 1971.", references);
            Assert.Contains("[1] RefTxt: 2. | LabelTxt: Seil R. Patellar height. Knee 2000.", references);
            Assert.Contains("LabelTxt: See also the tibial slope.", references);
            Assert.Contains("[2] text: Insall-Salvati", device.Do(p => p.Back()));
        }

        [Fact]
        public void OnlyACategoryWithReferencesHasTheReferencesMenu()
        {
            using var device = new Device();
            device.Home();
            // The Knee category has no references, so its page shows no menu at all.
            Assert.DoesNotContain("menu:", device.Do(p => p.Item("listView", 0)));

            var spine = device.Do(p => { p.Back(); p.WaitIdle(); p.Item("listView", 1); });
            Assert.Contains("menu: References", spine);
            Assert.Contains("[0] RefTxt: 1. | LabelTxt: Roussouly P. Sagittal alignment of the spine. Spine 2005.", device.Do(p => p.Menu("References")));
        }

        [Fact]
        public async Task AnImageIsStoredOnlyWithItsMd5AndOnlyInsideTheImagesFolder()
        {
            using var device = new Device();
            device.Home();
            var url = device.Server.Url + "/uploaded/knee.png";
            // The md5 comes from the synced database, the same file the app reads.
            var md5 = (string)Device.Query(Path.Combine(device.Images, "xray.sqlite"), "SELECT md5 FROM category WHERE name = 'Knee'");

            // With the md5's first character replaced by 0, the download is refused and no file is
            // written.
            var wrong = new DownloadManager.FileToDownload { Filename = "copy.png", Url = url, MD5 = "0" + md5.Substring(1) };
            Assert.False(await DownloadManager.Instance.StartDownload(wrong));
            Assert.False(File.Exists(Path.Combine(device.Images, "copy.png")));

            // A name that climbs out of the Images folder is refused even with the right md5, and
            // nothing appears in the parent folder.
            var outside = new DownloadManager.FileToDownload { Filename = "../copy.png", Url = url, MD5 = md5 };
            Assert.False(await DownloadManager.Instance.StartDownload(outside));
            Assert.False(File.Exists(Path.Combine(device.Images, "..", "copy.png")));

            var right = new DownloadManager.FileToDownload { Filename = "copy.png", Url = url, MD5 = md5 };
            Assert.True(await DownloadManager.Instance.StartDownload(right));
        }
    }
}
