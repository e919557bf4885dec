/*
 * Drives the app through Device, which boots it against the in-process content server and returns
 * each screen as a text dump once the app is idle. The tests check that dump for rows, titles and
 * images after opening categories and measures, pressing Back, switching bottom-navigation tabs
 * and typing in the search box.
 */
using Xunit;

namespace RadiologyMeasurements.Tests
{
    /// <summary>
    /// Browsing and searching the categories on the home screen.
    /// </summary>
    public class BrowseTests
    {
        [Fact]
        public void BrowseOpensSubcategoriesAndMeasuresAndBackReturns()
        {
            using var device = new Device();
            device.Home();

            // Row 0 of the root list is Knee; its page lists the measure with its second label and
            // a disclosure glyph.
            var knee = device.Do(p => p.Item("listView", 0));
            Assert.Contains("textViewTitle: Knee", knee);
            Assert.Contains("[0] LabelTxt: Patellar height | Label2Txt: Insall-Salvati index | Disclosure: \\uF054", knee);

            // Back is allowed to settle before the tap, so index 1 is read from the root list and
            // not from the Knee page being left.
            var spine = device.Do(p => { p.Back(); p.WaitIdle(); p.Item("listView", 1); });
            Assert.Contains("[0] categoryImage: image 26x34 | categoryTextView: Cervical spine", spine);
            Assert.Contains("[1] categoryImage: image 34x26 | categoryTextView: Lumbar spine", spine);

            var home = device.Do(p => p.Back());
            Assert.Contains("textViewTitle: Male", home);
            Assert.Contains("[2] categoryImage: image 36x24 | categoryTextView: Shoulder", home);
        }

        [Fact]
        public void TheRootListsACategoryWithoutPictureAndOpensAMeasureWithoutCategory()
        {
            using var device = new Device();
            // The server's data is changed before Home, so the first sync downloads a Knee with no
            // picture and one extra measure.
            device.Server.Execute("UPDATE category SET picture = NULL WHERE name = 'Knee';" +
                "INSERT INTO measure VALUES (9, 'Q angle', 'Angle Q', 'Quadriceps', 'Quadriceps', NULL, 9, 1, 1, 1, 1, 0, 'q angle', 'angle q')");

            var home = device.Home();
            Assert.Contains("[0] categoryTextView: Knee", home);
            Assert.Contains("[2] categoryImage: image 36x24 | categoryTextView: Shoulder", home);
            // With no picture the row has no categoryImage field, and the new measure follows the
            // categories in the root list.
            Assert.Contains("[3] LabelTxt: Q angle | Label2Txt: Quadriceps", home);
            Assert.Contains("textViewTitle: Q angle", device.Do(p => p.Item("listView", 3)));
        }

        [Fact]
        public void ACardCategoryShowsEachChildAsASectionFollowedByItsMeasures()
        {
            using var device = new Device();
            device.Home();
            // Opens the spine category; row 1 there is Lumbar spine.
            device.Do(p => p.Item("listView", 1));

            var card = device.Do(p => p.Item("listView", 1));
            Assert.Contains("textViewTitle: Lumbar spine", card);
            // The indented rows are the page's inner list: each child category gives a
            // leafNameTxt1 header row, followed by its measures.
            Assert.Contains("  [0] leafNameTxt1: Vertebral body\n  [1] LabelTxt: Vertebral body height", card);
            Assert.Contains("  [2] leafNameTxt1: Intervertebral disc\n  [3] LabelTxt: Disc height", card);
        }

        [Fact]
        public void TheBottomNavigationFiltersTheRootsForFemaleAndChild()
        {
            using var device = new Device();
            // The default Male tab leaves Pelvis out of the root list.
            Assert.DoesNotContain("Pelvis", device.Home());

            var female = device.Do(p => p.Nav("menu_female"));
            Assert.Contains("textViewTitle: Female", female);
            Assert.Contains("[2] categoryImage: image 48x32 | categoryTextView: Pelvis", female);
            // The star marks the selected tab in the dump.
            Assert.Contains("bottomNavigation: Male | Female* | Child | About", female);

            var child = device.Do(p => p.Nav("menu_child"));
            Assert.Contains("textViewTitle: Child", child);
            Assert.Contains("[0] categoryImage: image 32x32 | categoryTextView: Hip", child);
            Assert.DoesNotContain("Knee", child);
        }

        [Fact]
        public void SearchListsCategoriesThenMeasuresMatchingEveryWordAndClearingReloads()
        {
            using var device = new Device();
            device.Home();

            var cervical = device.Do(p => p.Type("searchView", "cervical"));
            Assert.Contains("[0] categoryImage: image 26x34 | categoryTextView: Cervical spine", cervical);
            Assert.Contains("[1] LabelTxt: Cervical lordosis", cervical);

            // Every typed word must match, and a partial word is enough: patella finds Patellar
            // height, and no second row appears.
            var words = device.Do(p => p.Type("searchView", "patella height"));
            Assert.Contains("[0] LabelTxt: Patellar height", words);
            Assert.DoesNotContain("[1]", words);

            // An empty query brings back the full root list.
            var cleared = device.Do(p => p.Type("searchView", ""));
            Assert.Contains("[0] categoryImage: image 40x30 | categoryTextView: Knee", cleared);
        }

        [Fact]
        public void SearchFindsNothingForAnUnknownWordALockedRowOrAnotherFilter()
        {
            using var device = new Device();
            device.Home();

            // One unmatched word empties the result, shoulder is a locked category, and pelvic is
            // not found under the Male tab.
            Assert.DoesNotContain("[0]", device.Do(p => p.Type("searchView", "patella nothing")));
            Assert.DoesNotContain("[0]", device.Do(p => p.Type("searchView", "shoulder")));
            Assert.DoesNotContain("[0]", device.Do(p => p.Type("searchView", "pelvic")));

            // On the Female tab the same query finds the measure.
            device.Do(p => p.Nav("menu_female"));
            Assert.Contains("[0] LabelTxt: Pelvic incidence", device.Do(p => p.Type("searchView", "pelvic")));
        }
    }
}
