/*
 * Runs the CloudDataStore steps that prepare a downloaded database on a small SQLite file, then
 * reads the results back with Device.Query. xUnit creates a new instance for each test, so the
 * constructor writes a fresh file every time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RadiologyMeasurements.Models;
using RadiologyMeasurements.Service;
using Xunit;

namespace RadiologyMeasurements.Tests
{
    /// <summary>
    /// The preparation of a downloaded database, on a small one built here.
    /// </summary>
    public class SyncRulesTests
    {
        /// <summary>
        /// GetTempFileName creates an empty file, which SQLite opens as an empty database.
        /// </summary>
        readonly string path = Path.GetTempFileName();
        readonly CloudDataStore store = new CloudDataStore();

        public SyncRulesTests()
        {
            // 1 is inactive with a child 2 and a grandchild 3; 4 is paid with a child 5 and a grandchild 6.
            Device.Query(path, "CREATE TABLE category (id INTEGER, parent INTEGER, active INTEGER, is_payed INTEGER);" +
                "CREATE TABLE measure (id INTEGER); CREATE TABLE version (revision INTEGER);" +
                "INSERT INTO category VALUES (1, NULL, 0, 0), (2, 1, 1, 0), (3, 2, 1, 0), (4, NULL, 1, 1), (5, 4, 1, 0), (6, 5, 1, 0), (7, NULL, 1, 0);" +
                "INSERT INTO measure VALUES (1); INSERT INTO version VALUES (3), (7), (5);");
        }

        /// <summary>
        /// Joins a column's values in id order into one string, so rows 1 to 7 read left to right;
        /// active starts as 0111111.
        /// </summary>
        string Column(string column) => (string)Device.Query(path, $"SELECT group_concat({column}, '') FROM (SELECT {column} FROM category ORDER BY id)");

        [Fact]
        public async Task AlterTableAddsTheMeasureColumnsOnce()
        {
            Assert.True(await store.AlterTable(path));
            Assert.Equal("1 0", (string)Device.Query(path, "SELECT active || ' ' || is_payed FROM measure"));
            // The first call adds active and is_payed to measure with values 1 and 0; the second
            // finds them there and returns false.
            Assert.False(await store.AlterTable(path));
        }

        [Fact]
        public async Task DeactivateDeletedReachesEveryDescendantOfAnInactiveCategory()
        {
            Assert.True(await store.DeactivateDeleted(path));
            // Category 1 was already inactive; 2 and 3 become inactive through it, while 4 to 7
            // stay active.
            Assert.Equal("0001111", Column("active"));
        }

        [Fact]
        public async Task LockMarksEveryDescendantOfAPaidCategoryPaid()
        {
            Assert.True(await store.Lock(path));
            // Only 4 was paid (0001000); its child 5 and grandchild 6 now are too, and 7 is
            // untouched.
            Assert.Equal("0001110", Column("is_payed"));
        }

        [Fact]
        public async Task ADatabaseIsValidOnlyWithAnActiveCategory()
        {
            Assert.True(await store.CheckSqliteValid(path));
            Device.Query(path, "UPDATE category SET active = 0");
            Assert.False(await store.CheckSqliteValid(path));
        }

        [Fact]
        public async Task TheRevisionIsTheHighestOneAndNullWithoutAny()
        {
            // Revisions 3, 7 and 5 give 7, the highest, not the last inserted.
            Assert.Equal(7, await store.GetVersionRevision(path));
            Device.Query(path, "DELETE FROM version");
            Assert.Null(await store.GetVersionRevision(path));
        }

        [Fact]
        public void AnImageIsListedOnceByNameAndMd5WithoutTheBackendPrefix()
        {
            var images = new List<IImage>();
            store.AddToListIfNotAlreadyPresent(images, App.BackendUrl + "/uploaded/knee.png", "a1");
            store.AddToListIfNotAlreadyPresent(images, "knee.png", "a1");
            store.AddToListIfNotAlreadyPresent(images, "knee.png", "b2");
            store.AddToListIfNotAlreadyPresent(images, "hip.png", "");
            // The prefixed URL is stored as knee.png, the repeat with the same md5 is skipped,
            // another md5 is added, and an entry with an empty md5 is not listed.
            Assert.Equal(new[] { "knee.png a1", "knee.png b2" }, images.Select(i => i.Filename + " " + i.MD5));
        }
    }
}
