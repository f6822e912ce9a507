/*
 * Checks that SmartHomeConfigurationRepository writes configurations to disk and reads them back
 * through MarcelloDatabase. The constructor points the store at a fresh temp folder. Each Reset
 * drops the open instance, so the next repository call must read the files rather than memory.
 * Dispose resets again before it deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BraraNo.Shared.BL;
using BraraNo.Shared.DAL;
using BraraNo.Shared.DL;
using Xunit;
using static BraraNo.Tests.TestSupport;

namespace BraraNo.Tests
{
    public class StoreTests : IDisposable
    {
        readonly string _dir = TempDir("StoreTests");

        public StoreTests()
        {
            MarcelloDatabase.DataFolder = _dir;
            MarcelloDatabase.Reset();
        }

        public void Dispose()
        {
            MarcelloDatabase.Reset();
            Directory.Delete(_dir, true);
        }

        [Fact]
        public async Task SavedItemsAreReloadedFromDiskFilteredAndDeleted()
        {
            // Current is kept across several Resets, so the test relies on each repository call
            // reaching the store afresh.
            var repository = SmartHomeConfigurationRepository.Current;
            var haus = new SmartHomeConfiguration { ID = Guid.NewGuid(), Name = "Haus" };
            haus.CloudMatic.Id = 4711;
            haus.Local.Host = "127.0.0.1";
            await repository.Save(haus);
            await repository.Save(new SmartHomeConfiguration { ID = Guid.NewGuid(), Name = "Garten" });

            // A new instance reads what the first one wrote; the ID may come as text.
            MarcelloDatabase.Reset();
            var loaded = await repository.Get(haus.ID.ToString());
            Assert.Equal("Haus", loaded.Name);
            Assert.Equal(4711, loaded.CloudMatic.Id);
            Assert.Equal("127.0.0.1", loaded.Local.Host);

            // Filters on a nested property: only Haus has CloudMatic.Id 4711, while Garten keeps
            // the default, so exactly one item must match.
            var filtered = MarcelloDatabase.Instance.GetItemsByFilter<SmartHomeConfiguration>(x => x.CloudMatic.Id == 4711);
            Assert.Equal(haus.ID, Assert.Single(filtered).ID);

            await repository.Delete(loaded);
            MarcelloDatabase.Reset();
            // After the delete and another reload from disk, only Garten is left, and Get by the
            // Guid, not its text, finds nothing for Haus.
            Assert.Equal(new[] { "Garten" }, (await repository.GetAll()).Select(x => x.Name));
            Assert.Null(await repository.Get(haus.ID));
        }
    }
}
