/*
 * Taps the locked Shoulder row on the home screen and checks the outcome against what
 * CrossInAppBilling.Owned holds, which the Device constructor empties.
 */
using System.IO;
using Plugin.InAppBilling;
using Xunit;

namespace RadiologyMeasurements.Tests
{
    /// <summary>
    /// Unlocking the paid data through the billing stand-in, which takes no payment.
    /// </summary>
    public class UnlockTests
    {
        [Fact]
        public void ALockedRowStaysLockedWhenTheStoreRefuses()
        {
            using var device = new Device();
            device.Home();

            var refused = device.Do(p => p.Item("listView", 2));
            Assert.Contains("toast: The store takes no payment (Billing unavailable)", refused);
            Assert.Contains("categoryTextView: Shoulder | lockTxt2: \\uF023", refused);
            var preferences = Path.Combine(device.Data, "shared_prefs", "fr.valdetix.radiologymeasurements_preferences.json");
            // Passes whether the preferences file is absent or lacks the unlockAllData key.
            Assert.False(File.Exists(preferences) && File.ReadAllText(preferences).Contains("unlockAllData"));
            // Search still leaves the locked category out.
            Assert.DoesNotContain("[0]", device.Do(p => p.Type("searchView", "shoulder")));
        }

        [Fact]
        public void AnOwnedProductUnlocksTheDataForGood()
        {
            using var device = new Device();
            device.Home();
            CrossInAppBilling.Owned.Add("com.beldafen.radiologymeasurements.unlockalldata");

            // Tapping with the product owned brings up the restore dialog.
            var restored = device.Do(p => p.Item("listView", 2));
            Assert.Contains("dialog: Congratulations Purchase restored.\nYou can now access to all data", restored);
            var unlocked = device.Do(p => p.Button("OK"));
            // The newline right after Shoulder shows the row ends there, with no lockTxt2 field.
            Assert.Contains("categoryTextView: Shoulder\n", unlocked);
            Assert.DoesNotContain("\\uF023", unlocked);
            Assert.Contains("[0] categoryImage: image 36x24 | categoryTextView: Shoulder", device.Do(p => p.Type("searchView", "shoulder")));

            CrossInAppBilling.Owned.Clear();
            // With Owned emptied, the relaunch can stay unlocked only through what the app stored
            // itself.
            var restarted = device.Home();
            Assert.DoesNotContain("\\uF023", restarted);
            var shoulder = device.Do(p => p.Item("listView", 2));
            Assert.Contains("textViewTitle: Shoulder", shoulder);
            // Shoulder now opens and shows its paid child.
            Assert.Contains("[0] categoryImage: image 24x36 | categoryTextView: Rotator cuff\n", shoulder);
        }
    }
}
