using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BraraNo.Shared;
using BraraNo.Shared.BL;
using BraraNo.Shared.CL;
using BraraNo.Shared.DAL;
using BraraNo.Shared.DL;
using Xunit;
using static BraraNo.Tests.TestSupport;
using Builder = BraraNo.Shared.BL.Program.ProgrammSkriptBuilder;
using CcuServer = BraraNo.Servers.CcuServer;

namespace BraraNo.Tests
{
    public class CcuScriptTests : IDisposable
    {
        /// <summary>
        /// The database folder for this instance, deleted in Dispose.
        /// </summary>
        readonly string _dir = TempDir("CcuScriptTests");
        readonly CcuServer _server;
        readonly CCU _ccu;

        public CcuScriptTests()
        {
            var port = FreePort();
            _server = new CcuServer(port, Data);
            _ccu = new CCU { ID = Guid.NewGuid(), IP = "127.0.0.1:" + port, CloudMaticId = 0, ModelDescription = "HomeMatic Central NEQ1234567" };
            MarcelloDatabase.DataFolder = _dir;
            MarcelloDatabase.Reset();
        }

        public void Dispose()
        {
            _server.Dispose();
            // The last test sets the static WifiName, so it is cleared here and does not leak into
            // other tests.
            AndroidStub.Device.WifiName = null;
            MarcelloDatabase.Reset();
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        [Fact]
        public async Task ProgramsAndLookupsAreAnsweredFromTheUnit()
        {
            Assert.Equal(1401, await Program.GetProgramIdByNameAsync(_ccu, "Licht Flur aus"));
            // An unknown program name gives 0, not an exception.
            Assert.Equal(0, await Program.GetProgramIdByNameAsync(_ccu, "Gibt es nicht"));

            // The same channel name on the central's own BidCoS-RF device (listed last) is skipped.
            Assert.Equal(1201, await Program.GetChannelIdByNameAsync(_ccu, "Licht Flur"));
            // 1304 is the STATE datapoint of channel 1303. The builder test expects the same
            // number as LeftVal for "Fenster Bad".
            Assert.Equal(1304, await Program.GetChannelDPFromTypeAsync(_ccu, 1303, "STATE"));
            Assert.Equal(951, await Program.GetSysvarIdByNameAsync(_ccu, "Anwesenheit"));
            Assert.Equal("Schaltaktor Flur", await Program.GetNameByDeviceAddressAsync(_ccu, "MEQ0234567"));

            // Unerasable programs stay.
            Assert.True(await Program.ProgramDeleteByNameAsync(_ccu, "Licht Flur aus"));
            // Both deletes report true, but only "Licht Flur aus" (1401) disappears. "Reboot" is
            // still found as 1403, so true does not mean the program was removed.
            Assert.True(await Program.ProgramDeleteByNameAsync(_ccu, "Reboot"));
            Assert.Equal(0, await Program.GetProgramIdByNameAsync(_ccu, "Licht Flur aus"));
            Assert.Equal(1403, await Program.GetProgramIdByNameAsync(_ccu, "Reboot"));
        }

        [Fact]
        public async Task NamesWithQuotesAndBackslashesReachTheUnitIntact()
        {
            // The quotes and the backslash must be escaped in the script, or the name would not
            // match program 1402.
            Assert.Equal(1402, await Program.GetProgramIdByNameAsync(_ccu, "Rollladen \"Süd\" \\ morgens"));
        }

        [Fact]
        public async Task BuilderCreatesTheProgramOnTheUnit()
        {
            // The name has the same quotes and backslash, so the lookup at the end also checks
            // escaping on creation.
            var name = "EASY \"Fenster\" \\ Licht";
            var builder = new Builder(_ccu, name);
            builder.AddFirstRule();
            Assert.True(await builder.AddConditionSwitchAsync(Builder.Level.Main, "Fenster Bad", Builder.OperatorType.And, true, Builder.CheckType.OnChange));
            // DP 1202 follows channel 1201, which "Licht Flur" resolves to in the lookup test.
            Assert.True(await builder.AddDestinationActorAsync("Licht Flur", "STATE", "1"));
            Assert.Contains("singleCondition.LeftVal(1304);", builder.FullProgramSkript);
            Assert.Contains("action.DestinationDP(1202);", builder.FullProgramSkript);
            // A Sub condition keeps the operator it is given (Or), not the check type.
            Assert.True(await builder.AddConditionSwitchAsync(Builder.Level.Sub, "Fenster Bad", Builder.OperatorType.Or, false, Builder.CheckType.OnRefresh));
            Assert.Contains("oSCTmp.OperatorType(2);oSCTmp.ConditionType(1);", builder.FullProgramSkript);

            Assert.True(await builder.ExecuteResultAsync());
            // The new program is expected to get an id above 1403, the largest program id these
            // tests see.
            Assert.True(await Program.GetProgramIdByNameAsync(_ccu, name) > 1403);
        }

        [Fact]
        public void SyncReadsTheTilesOfTheViewInOneScript()
        {
            // The settings are saved with this CCU because SyncWithCcu takes its unit from the
            // settings passed in.
            var settings = SettingsRepository.Get(false);
            settings.Ccu = _ccu;
            SettingsRepository.Save(settings);
            // A 2 x 2 layout holds tiles 0 to 3.
            var view = new View { ID = Guid.NewGuid(), Layout = new EasyDisplayLayout { ID = Guid.NewGuid(), Columns = 2, Rows = 2 } };
            ViewRepository.Save(view);
            Systemvariable Variable(string name, int type) => new Systemvariable { ID = Guid.NewGuid(), Name = name, Type = type, CcuSerialNumber = "NEQ1234567" };
            var rain = Variable("Regenmenge", 4);
            var text = Variable("Statustext", 20);
            var outside = Variable("Anwesenheit", 2);
            foreach (var variable in new[] { rain, text, outside }) MarcelloDatabase.Instance.SaveItem(variable);
            GridDisplayItem Tile(int no, Guid? shows, Guid? icon) => new GridDisplayItem { ID = Guid.NewGuid(), ViewId = view.ID, ItemNo = no, ClassTypeOfDataForView = typeof(Systemvariable), IdOfDataForView = shows, SystemvariableIdForIcon = icon };
            GridDisplayItemRepository.Save(Tile(0, rain.ID, null));
            // This tile shows no data but uses the text variable as its icon, and its value is
            // still expected to be read.
            GridDisplayItemRepository.Save(Tile(3, null, text.ID));
            GridDisplayItemRepository.Save(Tile(4, outside.ID, null)); // outside the 2 x 2 grid
            SystemvariableRepository.Systemvariables.Clear();

            // A call while a sync runs returns at once and leaves that sync's flag set.
            SystemvariableRepository.SyncWorking = true;
            SystemvariableRepository.SyncWithCcu(settings, view.ID);
            Assert.True(SystemvariableRepository.SyncWorking);
            SystemvariableRepository.SyncWorking = false;
            // With the flag cleared the sync now runs.
            SystemvariableRepository.SyncWithCcu(settings, view.ID);

            // 0.125 rounds away from zero; web entities are decoded.
            Assert.Equal("0.13", SystemvariableRepository.Get(rain.ID).Value);
            Assert.Equal("0.13", SystemvariableRepository.Get(rain.ID).LastValue);
            Assert.Equal("Tür & Tor zu", SystemvariableRepository.Get(text.ID).Value);
            // The variable of the tile outside the grid stays unread, so its value is null.
            Assert.Null(SystemvariableRepository.Get(outside.ID).Value);
            // An empty task is queued and waited on after the sync. Then the database is reset and
            // the item is read again, so the check covers the saved value.
            SystemvariableRepository.SaveQueue.QueueTask(() => { }).Wait();
            MarcelloDatabase.Reset();
            Assert.Equal("Tür & Tor zu", MarcelloDatabase.Instance.GetItem<Systemvariable>(text.ID).Value);
        }

        [Fact]
        public async Task ReadyAndLookupsOnlyWhileTheUnitAnswers()
        {
            Assert.True(_ccu.CheckIfCcuReady());
            Assert.True(_ccu.IsCcuReady);
            Assert.True(_ccu.CheckIfReachable());
            // Stopping the server makes the same checks fail, and each check updates IsCcuReady.
            _server.Dispose();
            Assert.False(await _ccu.CheckIfCcuReadyAsync());
            Assert.False(_ccu.IsCcuReady);
            Assert.False(_ccu.CheckIfReachable());
            // ThrowsAsync<Exception> requires exactly Exception, not a subclass, with this fixed
            // message.
            var unreachable = await Assert.ThrowsAsync<Exception>(() => Program.GetProgramIdByNameAsync(_ccu, "Reboot"));
            Assert.Equal("Fehler in GetProgramIdByNameAsync!", unreachable.Message);
        }

        [Fact]
        public void FirmwareNeedsTheMinimumMajorAndMinor()
        {
            bool Valid(string version) => new CCU { FirmwareVersion = version }.IsFirmwareValid();
            Assert.True(Valid("2.9.0"));
            // "3" counts as major 3 and passes the default minimum, which 2.8.9 misses.
            Assert.True(Valid("3"));
            Assert.False(Valid("2.8.9"));
            Assert.False(Valid(null));
            var custom = CustomClass.GetInstance();
            // A start package raises the minimum to 3.1.0. 3.0.5 then fails, while "3.1" passes
            // with no patch given.
            custom.CustomersPackage = new StartPackage { CCU = new StartPackageCcu { MinFirmwareVersionRequired = "3.1.0" } };
            try
            {
                Assert.False(Valid("3.0.5"));
                Assert.True(Valid("3.1"));
            }
            finally
            {
                // The singleton is cleared in finally so later tests see the default minimum
                // again.
                custom.CustomersPackage = null;
            }
        }

        [Fact]
        public void UrlIsLocalAtHomeOrWithoutCloudId()
        {
            var ccu = new CCU { IP = "127.0.0.1:8181", CloudMaticId = 4711, HomeWifiName = "Heimnetz" };
            // The Wi-Fi name is compared ignoring case, so "HEIMNETZ" matches "Heimnetz" and the
            // local URL is used.
            AndroidStub.Device.WifiName = "HEIMNETZ";
            Assert.Equal("http://127.0.0.1:8181/", ccu.CcuUrl);
            AndroidStub.Device.WifiName = "Nachbar";
            // On another network the URL is built from the cloud id, here 4711.
            Assert.Equal("https://4711.meine-homematic.de/", ccu.CcuUrl);
            Assert.False(ccu.InternalConnection);
            ccu.CloudMaticId = 0;
            // With id 0 the local URL is used even though the Wi-Fi is still "Nachbar".
            Assert.Equal("http://127.0.0.1:8181/", ccu.CcuUrl);
        }
    }
}
