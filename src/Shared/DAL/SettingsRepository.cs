using System.Linq;
using System.Threading.Tasks;
using BraraNo.Shared.BL;
using BraraNo.Shared.DL;

namespace BraraNo.Shared.DAL
{
    /// <summary>
    /// Stores the one Settings record. Get creates and stores it on first use, so it never returns
    /// null. One object is kept per open store: Get() hands it out, Get(false) reads the record
    /// again from the database into it, and Save brings another object's values into it, so every
    /// screen that holds it sees the current record.
    /// </summary>
    public class SettingsRepository
    {
        private static readonly object _lock = new object();
        private static Settings _cached;
        private static MarcelloDatabase _cachedFrom;

        protected SettingsRepository()
        {
        }

        public static Settings Get(bool useCache = true)
        {
            lock (_lock)
            {
                var db = MarcelloDatabase.Instance;
                if (useCache && _cached != null && _cachedFrom == db)
                {
                    return _cached;
                }

                var settings = db.GetItems<Settings>().FirstOrDefault();
                if (settings == null)
                {
                    settings = new Settings() { ID = System.Guid.NewGuid() };
                    db.SaveItem(settings);
                }

                return Keep(settings, db);
            }
        }

        public static Task<Settings> GetAsync(bool useCache = true)
        {
            return Task.Run(() => Get(useCache));
        }

        public static void Save(Settings settings)
        {
            lock (_lock)
            {
                var db = MarcelloDatabase.Instance;
                db.SaveItem(settings);
                Keep(settings, db);
            }
        }

        private static Settings Keep(Settings settings, MarcelloDatabase db)
        {
            if (_cached == null || _cachedFrom != db)
            {
                _cached = settings;
                _cachedFrom = db;
            }
            else if (settings != _cached)
            {
                foreach (var property in typeof(Settings).GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
                {
                    property.SetValue(_cached, property.GetValue(settings));
                }
            }

            return _cached;
        }

        public static Task SaveAsync(Settings settings)
        {
            return Task.Run(() => Save(settings));
        }

        /// <summary>
        /// Moves the push account kept in the old Settings.PushData into EssentialSettings, once
        /// (PushDataMigrated). Push data already kept in EssentialSettings is not overwritten.
        /// </summary>
        public static async Task MigratePushData()
        {
            var settings = await GetAsync(false);
            if (settings.PushDataMigrated)
            {
                return;
            }

            if (settings.PushDataAvailable && !EssentialSettings.PushDataAvailable)
            {
                var pushData = settings.PushData;
                EssentialSettings.CloudMaticId = pushData.CloudMaticId;
                EssentialSettings.CloudMaticUsername = pushData.CloudMaticUsername;
                EssentialSettings.CloudMaticPassword = pushData.CloudMaticPassword;
                EssentialSettings.PushMessagesActivated = pushData.PushMessagesActivated;
                EssentialSettings.GroupPushMessages = pushData.GroupPushMessages;
                EssentialSettings.DeviceUniqueTag = pushData.DeviceUniqueTag;
                EssentialSettings.IsRegisterDataAlreadySentToEasyServer = pushData.IsRegisterDataAlreadySentToEasyServer;
            }

            settings.PushData = null;
            settings.PushDataMigrated = true;
            await SaveAsync(settings);
        }
    }
}
