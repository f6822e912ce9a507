/*
 * Tests what the app prepares at start before the splash screen routes on, and how the
 * repositories store and return entities. Start launches the app through AppHost in the test's
 * data folder and waits until an activity other than the splash is on top and not finishing.
 * Dispose resets the device stub and MarcelloDatabase, so the next test opens its own store. The
 * tests cover three areas of start-up: migrating old cloud settings into a SmartHomeConfiguration,
 * falling back to a stored active configuration, and backing up and restoring the store around an
 * upgrade. They also check per-repository rules on order, copies, timestamps, HTML decoding and
 * the system variable cache.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
#pragma warning disable CS0612 // the old cloud settings the migration reads
using AndroidStub;
using BraraNo.Droid;
using BraraNo.Host;
using BraraNo.Shared.BL;
using BraraNo.Shared.CL;
using BraraNo.Shared.DAL;
using BraraNo.Shared.DL;
using Xunit;
using static BraraNo.Tests.TestSupport;

namespace BraraNo.Tests
{
    /// <summary>The data the splash screen prepares before it routes, and the repositories.</summary>
    public class DataAtStartTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own temp folder.
        /// </summary>
        readonly string _dir = TempDir("DataAtStart");
        readonly AppHost _host = new AppHost();

        public DataAtStartTests() => UseDataFolder(_dir);

        public void Dispose()
        {
            // Resetting MarcelloDatabase drops the instance opened on this test's folder. Without
            // it, the next test would read through the old one.
            Device.Reset();
            MarcelloDatabase.Reset();
        }

        // The splash hands over from a thread-pool thread, which the host's idle wait does not see.
        Android.App.Activity Start()
        {
            _host.Start(_dir);
            // The wait ends only when a screen other than the splash is on top and not finishing,
            // so a screen that is started and closed at once does not count.
            Until(() => Device.Top is Android.App.Activity top && !(top is SplashActivity) && !top.IsFinishing, 100);
            return Device.Top;
        }

        /// <summary>
        /// Blocks on the async GetAll with Result, because the tests that use it are synchronous.
        /// </summary>
        static SmartHomeConfiguration[] Configurations() => SmartHomeConfigurationRepository.Current.GetAll().Result.ToArray();

        static SmartHomeConfiguration Save(string name)
        {
            // Each saved configuration gets a new ID and the same CloudMatic id. Wait blocks until
            // the save has finished.
            var config = new SmartHomeConfiguration { ID = Guid.NewGuid(), Name = name };
            config.CloudMatic.Id = 1001;
            SmartHomeConfigurationRepository.Current.Save(config).Wait();
            return config;
        }

        [Fact]
        public void Old_cloud_settings_become_the_active_configuration_once()
        {
            // Settings in the old form: TypeOfUse 1, the cloud account held in the Settings record
            // itself, and no migrated flag.
            SettingsRepository.Save(new Settings { ID = Guid.NewGuid(), TypeOfUse = 1, CloudMaticId = 1001, Username = "anna", Password = "sonne42", AutoLogin = true });

            // The first start turns these settings into a single configuration with the default
            // name, makes it active and sets SmartHomeConfigurationMigrated.
            Assert.IsType<CloudMaticSmartHomeActivity>(Start());
            var config = Assert.Single(Configurations());
            Assert.Equal("SmartHome Konfiguration", config.Name);
            Assert.Equal((1001, "anna", "sonne42", true), (config.CloudMatic.Id, config.CloudMatic.Username, config.CloudMatic.Password, config.CloudMatic.IsAutoLoginActivated));
            var settings = SettingsRepository.Get(false);
            Assert.Equal(config.ID, settings.ActiveSmartHomeConfigurationId);
            Assert.True(settings.SmartHomeConfigurationMigrated);

            // A second start keeps the same single configuration, so the migrated flag prevents a
            // second migration.
            Assert.IsType<CloudMaticSmartHomeActivity>(Start());
            Assert.Equal(config.ID, Assert.Single(Configurations()).ID);
        }

        [Fact]
        public void An_active_ID_naming_no_configuration_gives_way_to_the_first_stored()
        {
            var first = Save("Haus");
            Save("Garten");
            // The active ID is a fresh Guid that names no stored configuration, and TypeOfUse is
            // 4.
            SettingsRepository.Save(new Settings { ID = Guid.NewGuid(), TypeOfUse = 4, SmartHomeConfigurationMigrated = true, ActiveSmartHomeConfigurationId = Guid.NewGuid() });

            Assert.IsType<CloudMaticSmartHomeActivity>(Start());
            var settings = SettingsRepository.Get(false);
            // Start falls back to Haus, the first saved configuration, and sets TypeOfUse to 1.
            Assert.Equal((first.ID, 1), (settings.ActiveSmartHomeConfigurationId, settings.TypeOfUse));
        }

        [Fact]
        public async Task Active_check_keeps_what_EssentialSettings_names_and_changes_nothing_without_configurations()
        {
            // No configuration exists yet, so the check leaves both the dangling active ID and
            // TypeOfUse 4 untouched.
            var deleted = Guid.NewGuid();
            SettingsRepository.Save(new Settings { ID = Guid.NewGuid(), TypeOfUse = 4, ActiveSmartHomeConfigurationId = deleted });
            await SmartHomeConfigurationRepository.Current.CheckActiveConfiguration();
            Assert.Equal((deleted, 4), (SettingsRepository.Get(false).ActiveSmartHomeConfigurationId, SettingsRepository.Get(false).TypeOfUse));

            Save("Haus");
            // With configurations stored and EssentialSettings naming one of them, the check still
            // leaves the Settings record with the deleted ID and TypeOfUse 4.
            EssentialSettings.ActiveSmartHomeConfigurationId = Save("Garten").ID.ToString();
            await SmartHomeConfigurationRepository.Current.CheckActiveConfiguration();
            Assert.Equal((deleted, 4), (SettingsRepository.Get(false).ActiveSmartHomeConfigurationId, SettingsRepository.Get(false).TypeOfUse));
        }

        [Fact]
        public void The_backup_of_one_start_is_restored_once_after_the_upgrade()
        {
            var haus = Save("Haus");
            var garten = Save("Garten");
            // The migration is already done and the active configuration exists, so this first
            // start only writes the backup.
            SettingsRepository.Save(new Settings { ID = Guid.NewGuid(), TypeOfUse = 1, SmartHomeConfigurationMigrated = true, ActiveSmartHomeConfigurationId = haus.ID });
            Start();
            // The backup is a folder with one text file per entity type. The configuration file
            // holds one separator per record, so two records split into three parts and Length - 1
            // gives 2.
            var backup = Path.Combine(_dir, "MarcelloDB.backup");
            Assert.Contains(Settings.Limiter, File.ReadAllText(Path.Combine(backup, "BraraNo.Shared.BL.Settings.txt")));
            Assert.Equal(2, File.ReadAllText(Path.Combine(backup, "BraraNo.Shared.BL.SmartHomeConfiguration.txt")).Split("EASY==SMARTHOMECONFIGURATION==EASY").Length - 1);
            // DatabaseBackuped records that the backup was written.
            Assert.True(SettingsRepository.Get(false).DatabaseBackuped);

            // The upgrade leaves an empty store behind.
            Directory.Delete(Path.Combine(_dir, "MarcelloDB"), true);
            // With the store gone, start restores both configurations in saved order, keeps the
            // active ID and TypeOfUse, and sets DatabaseUpgraded.
            Assert.IsType<CloudMaticSmartHomeActivity>(Start());
            Assert.Equal(new[] { "Haus", "Garten" }, Configurations().Select(x => x.Name));
            var settings = SettingsRepository.Get(false);
            Assert.Equal((haus.ID, 1, true), (settings.ActiveSmartHomeConfigurationId, settings.TypeOfUse, settings.DatabaseUpgraded));

            // Garten is deleted and the app started again, yet it does not come back, so the
            // backup is restored only once.
            SmartHomeConfigurationRepository.Current.Delete(garten).Wait();
            Start();
            Assert.Equal("Haus", Assert.Single(Configurations()).Name);
        }

        [Fact]
        public void Repositories_store_each_entity_and_keep_their_order_copies_and_stamps()
        {
            // Timestamps are compared with a time taken before any save, so DateUpdated must be
            // set while saving.
            var before = DateTime.Now;
            AttributedUrlRepository.Save(new AttributedUrl { ID = Guid.NewGuid() });
            ClockWidgetRepository.Save(new ClockWidget { ID = Guid.NewGuid() });
            DisplayLayoutRepository.Save(new EasyDisplayLayout { ID = Guid.NewGuid(), Columns = 3, Rows = 4 });
            EasyCamRepository.Save(new EasyCam { ID = Guid.NewGuid() });
            Assert.True(EasyDoorbellCameraRepository.SaveAsync(new EasyDoorbellCamera { ID = Guid.NewGuid() }).Result);
            PrecenseBeaconRepository.Save(new PrecenseBeacon { ID = Guid.NewGuid() });
            CameraRepository.Save(new Camera { ID = Guid.NewGuid(), Ip = "127.0.0.1" });
            // Only ModelDescription is given. The Serialnumber read back below is LEQ0000001, the
            // part after the last space.
            CcuRepository.Save(new CCU { ID = Guid.NewGuid(), ModelDescription = "HomeMatic Central LEQ0000001" });
            DeviceParameterValuesRepository.Save(new DeviceParameterValues { ID = Guid.NewGuid() });
            ProgramRepository.Save(new Shared.BL.Program { ID = Guid.NewGuid(), Name = "Licht" });
            ProgramRepository.Save(new Shared.BL.Program { ID = Guid.NewGuid(), Name = "Heizung" });
            // These device descriptions get no ID, yet both are stored as separate records.
            DeviceRepository.Save(new DeviceDescription { Address = "LEQ0000002", DeviceType = "HM-LC-Sw1-FM" });
            DeviceRepository.Save(new DeviceDescription { Address = "LEQ0000003", DeviceType = "HM-CC-RT-DN" });
            ViewRepository.Save(new View { ID = Guid.NewGuid(), Index = 2, Name = "Keller", Layout = new EasyDisplayLayout { Columns = 2, Rows = 2 } });
            Assert.True(ViewRepository.SaveAsync(new View { ID = Guid.NewGuid(), Index = 1, Name = "Erdgeschoss" }).Result);
            var tile = new GridDisplayItem { ID = Guid.NewGuid(), ViewId = Guid.NewGuid(), ClassTypeOfDataForView = typeof(Systemvariable) };
            GridDisplayItemRepository.Save(tile);

            // Resetting forces every read below through a newly opened database instead of the
            // instance that did the saves.
            MarcelloDatabase.Reset();
            Assert.Single(AttributedUrlRepository.GetAll());
            Assert.Single(ClockWidgetRepository.GetAll());
            // 3 columns times 4 rows gives 12, so one product checks both fields of the single
            // layout.
            Assert.Equal(12, DisplayLayoutRepository.GetAll().Select(x => x.Columns * x.Rows).Single());
            Assert.Single(EasyCamRepository.GetAll());
            Assert.Single(EasyDoorbellCameraRepository.GetAll());
            Assert.Single(PrecenseBeaconRepository.GetAllAsync().Result);
            Assert.Equal("127.0.0.1", CameraRepository.GetAll().Single().Ip);
            Assert.Equal("LEQ0000001", CcuRepository.GetAll().Single().Serialnumber);
            Assert.True(DeviceParameterValuesRepository.GetAll().Single().DateUpdated >= before);
            // Programs come back sorted by name, Heizung before Licht, not in save order. Devices
            // likewise come back by DeviceType.
            Assert.Equal(new[] { "Heizung", "Licht" }, ProgramRepository.GetAll().Select(x => x.Name));
            Assert.All(ProgramRepository.GetAll(), x => Assert.True(x.DateUpdated >= before));
            Assert.Equal(new[] { "HM-CC-RT-DN", "HM-LC-Sw1-FM" }, DeviceRepository.GetAll().Select(x => x.DeviceType));
            // Erdgeschoss comes before Keller, which matches both Index and name order.
            Assert.Equal(new[] { "Erdgeschoss", "Keller" }, ViewRepository.GetAllAsync().Result.Select(x => x.Name));
            // Keller's nested 2 by 2 Layout is stored with the view.
            Assert.Equal(2, ViewRepository.GetAll().Single(x => x.Name == "Keller").Layout.Rows);
            Assert.Equal(typeof(Systemvariable), GridDisplayItemRepository.GetByViewId(tile.ViewId).Result.Single().ClassTypeOfDataForView);
            // An unknown view ID gives an empty result, not null.
            Assert.Empty(GridDisplayItemRepository.GetByViewId(Guid.NewGuid()).Result);
        }

        [Fact]
        public void Parameter_descriptions_are_html_decoded_stamped_filtered_and_copied()
        {
            var before = DateTime.Now;
            // Value and Unit hold HTML entities. ValueKey is the full key, while the filter below
            // takes only its last part.
            var item = new ParameterDescription { ID = Guid.NewGuid(), ChannelAddress = "LEQ0000002:1", ValueKey = "BidCos-RF.LEQ0000002:1.STATE", Value = "Tür &amp; Tor", Unit = "&deg;C" };
            ParameterDescriptionRepository.Save(item);
            var all = ParameterDescriptionRepository.GetAll();

            // GetByFilter matches the channel address and the short parameter name STATE. The full
            // ValueKey finds nothing.
            var stored = Assert.Single(ParameterDescriptionRepository.GetByFilter("LEQ0000002:1", "STATE"));
            Assert.Equal(("Tür & Tor", "°C"), (stored.Value, stored.Unit));
            Assert.True(stored.DateUpdated >= before);
            Assert.Empty(ParameterDescriptionRepository.GetByFilter("LEQ0000002:1", "BidCos-RF.LEQ0000002:1.STATE"));

            ParameterDescriptionRepository.Delete(item.ID);
            // all was read before the delete and still holds one item, so GetAll returns a
            // separate list rather than a live view.
            Assert.Single(all);
            Assert.Empty(ParameterDescriptionRepository.GetAll());
        }

        [Fact]
        public void System_variable_cache_is_refreshed_by_type_save_and_delete()
        {
            // Clearing the static cache makes GetAll load from the database, where the items below
            // are saved directly without the repository.
            SystemvariableRepository.Systemvariables.Clear();
            MarcelloDatabase.Instance.SaveItem(new Systemvariable { ID = Guid.NewGuid(), Name = "Wert", Type = 4 });
            MarcelloDatabase.Instance.SaveItem(new Systemvariable { ID = Guid.NewGuid(), Name = "Anwesend", Type = 2 });
            // GetAll returns the variables sorted by name.
            Assert.Equal(new[] { "Anwesend", "Wert" }, SystemvariableRepository.GetAll().Select(x => x.Name));

            // By type leaves the other types in the cache.
            var wert = SystemvariableRepository.GetAllByType(4).Single();
            Assert.Equal(new[] { "Anwesend", "Wert" }, SystemvariableRepository.GetAll().Select(x => x.Name));
            wert.Value = "3.14";
            SystemvariableRepository.Save(wert);
            SystemvariableRepository.Save(new Systemvariable { ID = Guid.NewGuid(), Name = "Neu", Type = 4 });
            // A new item is appended after the cached ones rather than sorted in.
            Assert.Equal(new[] { "Anwesend", "Wert", "Neu" }, SystemvariableRepository.GetAll().Select(x => x.Name));
            // The database write of a save can finish later, so the test polls for the new value.
            Until(() => MarcelloDatabase.Instance.GetItem<Systemvariable>(wert.ID).Value == "3.14");

            SystemvariableRepository.Delete(wert);
            // Delete removes the variable from both the cache and the database.
            Assert.Equal(new[] { "Anwesend", "Neu" }, SystemvariableRepository.GetAll().Select(x => x.Name));
            Assert.Null(MarcelloDatabase.Instance.GetItem<Systemvariable>(wert.ID));
        }
    }
}
