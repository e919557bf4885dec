/*
 * Launches the app against the content server and follows the synchronization screen to the home
 * screen, checking what the sync writes into the local database and the Images folder.
 * Server.Delay slows replies so the synchronization screen can be seen before it moves on, and
 * Server.Execute changes the served data. A relaunch on the same device runs a later sync over the
 * local database that is already there.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using RadiologyMeasurements.Helpers;
using Xunit;

namespace RadiologyMeasurements.Tests
{
    /// <summary>
    /// Start and sync, through the phone and the content server.
    /// </summary>
    public class SyncTests
    {
        [Fact]
        public void FirstSyncDownloadsAndPreparesTheDatabaseThenOpensHome()
        {
            using var device = new Device();
            // The half-second delay keeps the sync screen up when Launch returns its first screen.
            device.Server.Delay = TimeSpan.FromSeconds(0.5);

            var sync = device.Launch();
            Assert.Contains("== SynchronizationActivity ==", sync);
            Assert.Contains("txtLoading: Downloading data, please wait...", sync);
            // A first sync, with no local database, offers no Skip button.
            Assert.DoesNotContain("skipBtn", sync);

            var home = device.Until("== HomeActivity ==");
            Assert.Contains("textViewTitle: Male", home);
            Assert.Contains("[0] categoryImage: image 40x30 | categoryTextView: Knee", home);
            Assert.Contains("categoryTextView: Shoulder | lockTxt2: \\uF023", home);
            var database = Path.Combine(device.Images, "xray.sqlite");
            // Olecranon comes out inactive and Rotator cuff paid in the prepared copy.
            Assert.Equal(0L, Device.Query(database, "SELECT active FROM category WHERE name = 'Olecranon'"));
            Assert.Equal(1L, Device.Query(database, "SELECT is_payed FROM category WHERE name = 'Rotator cuff'"));
            // Images of active categories only, each with the md5 that the database gives.
            Assert.False(File.Exists(Path.Combine(device.Images, "olecranon.png")));
            // The UNION finds each image's md5 whether a category or a measure item names it, and
            // that md5 must equal the md5 of the stored file.
            foreach (var image in new[] { "knee.png", "cuff.png", "patella.png" })
                Assert.Equal(Device.Query(database, $"SELECT md5 FROM category WHERE picture = '{image}' UNION SELECT md5 FROM measureitem WHERE data = '{image}'"),
                    MD5Helper.CalculateMD5(File.ReadAllBytes(Path.Combine(device.Images, image))));
        }

        [Fact]
        public void AnImageTheServerFailsIsNotAskedForAgainByTheScanThatFollows()
        {
            using var device = new Device();
            device.Server.Execute("UPDATE category SET picture = 'missing.png' WHERE name = 'Knee'");

            var home = device.Home();
            Assert.Contains("[0] categoryImage: no image | categoryTextView: Knee", home);
            // The scan that follows still fetches the measure images, and asks no more after them.
            Assert.True(File.Exists(Path.Combine(device.Images, "patella.png")));
            // The request record is taken once the measure image is stored and must not change in
            // the next second.
            var requests = device.Server.Requests;
            Thread.Sleep(1000);
            Assert.Equal(requests, device.Server.Requests);
        }

        [Fact]
        public void LaterSyncKeepsTheDatabaseOfTheSameRevisionAndDownloadsANewOne()
        {
            using var device = new Device();
            device.Home();
            var database = Path.Combine(device.Images, "xray.sqlite");
            // The local copy is renamed so that a later sync shows whether it was kept or
            // replaced.
            Device.Query(database, "UPDATE category SET name = 'Kept' WHERE name = 'Knee'");
            device.Server.Delay = TimeSpan.FromSeconds(0.5);

            var sync = device.Launch();
            Assert.Contains("txtLoading: Searching for updates", sync);
            Assert.Contains("skipBtn: [Skip]", sync);
            Assert.Contains("categoryTextView: Kept", device.Until("== HomeActivity =="));

            // Revision 2 on the server makes the next launch download the database, which brings
            // Knee back.
            device.Server.Execute("INSERT INTO version VALUES (2)");
            var home = device.Home();
            Assert.Contains("categoryTextView: Knee", home);
            Assert.Equal(2L, Device.Query(database, "SELECT max(revision) FROM version"));
        }

        [Fact]
        public void SkipWhileTheServerIsSlowOpensHomeOnTheLocalDatabase()
        {
            using var device = new Device();
            device.Home();
            // Thirty seconds is longer than Until waits, so home can appear only through Skip, on
            // the local copy with the old name.
            device.Server.Delay = TimeSpan.FromSeconds(30);
            device.Server.Execute("INSERT INTO version VALUES (2); UPDATE category SET name = 'New' WHERE name = 'Knee'");

            Assert.Contains("skipBtn: [Skip]", device.Launch());
            device.Phone.Tap("skipBtn");
            var home = device.Until("== HomeActivity ==");
            Assert.Contains("== HomeActivity ==", home);
            Assert.Contains("categoryTextView: Knee", home);
        }

        [Fact]
        public void WithoutDatabaseAndServerRetryAfterTheServerIsUpSyncs()
        {
            // The port is reserved and BACKEND_URL is set, but nothing listens on that port until
            // StartServer.
            using var device = new Device(serverUp: false);

            device.Launch();
            var screen = device.Until("Check your network");
            Assert.Contains("dialog:  Check your network", screen);
            Assert.Contains("[Retry]", screen);
            Assert.Contains("== SynchronizationActivity ==", device.Do(p => p.Back()));

            // The server starts on the port already in BACKEND_URL, so Retry reaches it without a
            // relaunch.
            device.StartServer();
            device.Phone.Button("Retry");
            var home = device.Until("== HomeActivity ==");
            Assert.DoesNotContain("dialog", home);
            Assert.Contains("categoryTextView: Knee", home);
        }
    }
}
