using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BraraNo.Shared.BL;
using BraraNo.Shared.BL.Contracts;
using BraraNo.Shared.DAL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BraraNo.Shared.DL
{
    /// <summary>
    /// The app's object store. Each entity type has its own collection, keyed by the entity's ID
    /// and kept as one JSON file in the folder "MarcelloDB" below DataFolder. Items are stored as
    /// copies: a read returns new objects, and a change counts only after SaveItem.
    /// </summary>
    public class MarcelloDatabase
    {
        private const string StoreFolderName = "MarcelloDB";
        private const string BackupFolderName = "MarcelloDB.backup";

        private static readonly object _lock = new object();
        private static MarcelloDatabase _instance;

        /// <summary>
        /// Folder of the app's private files. The host and the tests set it before the first use.
        /// </summary>
        public static string DataFolder { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        public static MarcelloDatabase Instance
        {
            get
            {
                lock (_lock)
                {
                    return _instance = _instance ?? new MarcelloDatabase(Path.Combine(DataFolder, StoreFolderName));
                }
            }
        }

        /// <summary>
        /// Drops the instance, so the next access reads the store again from DataFolder.
        /// </summary>
        public static void Reset()
        {
            lock (_lock)
            {
                _instance = null;
            }
        }

        private static readonly JsonSerializer _reader = JsonSerializer.Create(new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        });

        // A computed getter that throws while an item is written is left out of the stored item.
        private static readonly JsonSerializer _writer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Error = (sender, args) => args.ErrorContext.Handled = true,
        });

        private readonly string _folder;
        private readonly Dictionary<Type, JObject> _collections = new Dictionary<Type, JObject>();

        private MarcelloDatabase(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(_folder);
        }

        #region Items

        public T GetItem<T>(object id) where T : class, IMarcelloDbEntity
        {
            var key = KeyOf(id);
            if (key == null)
            {
                return null;
            }

            lock (_lock)
            {
                var token = Collection(typeof(T))[key];
                return token?.ToObject<T>(_reader);
            }
        }

        public IEnumerable<T> GetItems<T>() where T : class, IMarcelloDbEntity
        {
            lock (_lock)
            {
                return Collection(typeof(T)).Properties().Select(p => p.Value.ToObject<T>(_reader)).ToList();
            }
        }

        public IEnumerable<T> GetItemsByFilter<T>(Func<T, bool> predicate) where T : class, IMarcelloDbEntity
        {
            return GetItems<T>().Where(predicate).ToList();
        }

        public void SaveItem<T>(T item) where T : class, IMarcelloDbEntity
        {
            var key = KeyOfItem(item);
            lock (_lock)
            {
                var collection = Collection(typeof(T));
                collection[key] = JToken.FromObject(item, _writer);
                Write(typeof(T), collection);
            }
        }

        public void DeleteItem<T>(T item) where T : class, IMarcelloDbEntity
        {
            var key = KeyOfItem(item);
            lock (_lock)
            {
                var collection = Collection(typeof(T));
                if (collection.Remove(key))
                {
                    Write(typeof(T), collection);
                }
            }
        }

        public Task<T> GetItemAsync<T>(object id) where T : class, IMarcelloDbEntity
        {
            return Task.Run(() => GetItem<T>(id));
        }

        public Task<IEnumerable<T>> GetItemsAsync<T>() where T : class, IMarcelloDbEntity
        {
            return Task.Run(() => GetItems<T>());
        }

        public Task SaveItemAsync<T>(T item) where T : class, IMarcelloDbEntity
        {
            return Task.Run(() => SaveItem(item));
        }

        public Task DeleteItemAsync<T>(T item) where T : class, IMarcelloDbEntity
        {
            return Task.Run(() => DeleteItem(item));
        }

        #endregion

        #region Backup

        /// <summary>
        /// Writes the store once into the backup folder, before the database is upgraded: one text
        /// file per entity type, each item as JSON followed by the type's Limiter. An existing
        /// backup is kept. Settings.DatabaseBackuped marks that this has been done.
        /// </summary>
        public static Task BackupData()
        {
            return Task.Run(() =>
            {
                var db = Instance;
                var settings = SettingsRepository.Get(false);
                if (settings.DatabaseBackuped)
                {
                    return;
                }

                lock (_lock)
                {
                    var backupFolder = Path.Combine(DataFolder, BackupFolderName);
                    if (!Directory.Exists(backupFolder))
                    {
                        var tempFolder = backupFolder + ".tmp";
                        Directory.CreateDirectory(tempFolder);
                        foreach (var type in Directory.GetFiles(db._folder, "*.json").Select(TypeOfFile).Where(t => t != null))
                        {
                            var items = db.Collection(type).Properties().Select(p => p.Value.ToString(Formatting.Indented) + Environment.NewLine + LimiterOf(type) + Environment.NewLine);
                            File.WriteAllText(Path.Combine(tempFolder, type.FullName + ".txt"), string.Concat(items));
                        }
                        Directory.Move(tempFolder, backupFolder);
                    }
                }

                settings.DatabaseBackuped = true;
                SettingsRepository.Save(settings);
            });
        }

        /// <summary>
        /// Once after an upgrade, brings back every item of the backup that the store lacks. The
        /// store keeps one Settings record: when it lacks the backup's, that one takes the place of
        /// the settings the upgraded store began with. Settings.DatabaseUpgraded marks that this
        /// has been done.
        /// </summary>
        public static Task RestoreAfterDatabaseUpgradeIfNeeded()
        {
            return Task.Run(() =>
            {
                var db = Instance;
                var settings = SettingsRepository.Get(false);
                if (settings.DatabaseUpgraded)
                {
                    return;
                }

                lock (_lock)
                {
                    var backupFolder = Path.Combine(DataFolder, BackupFolderName);
                    var files = Directory.Exists(backupFolder) ? Directory.GetFiles(backupFolder, "*.txt") : new string[0];
                    foreach (var file in files)
                    {
                        var type = TypeOfFile(file);
                        if (type == null)
                        {
                            continue;
                        }

                        var collection = db.Collection(type);
                        var changed = false;
                        foreach (var part in File.ReadAllText(file).Split(LimiterOf(type)).Where(p => !string.IsNullOrWhiteSpace(p)))
                        {
                            var item = JObject.Parse(part);
                            var key = KeyOf((string)item["ID"]);
                            if (key == null || collection[key] != null)
                            {
                                continue;
                            }

                            if (type == typeof(Settings))
                            {
                                collection.RemoveAll();
                                settings = item.ToObject<Settings>(_reader);
                                settings.DatabaseBackuped = true;
                            }
                            collection[key] = item;
                            changed = true;
                        }

                        if (changed)
                        {
                            db.Write(type, collection);
                        }
                    }
                }

                settings.DatabaseUpgraded = true;
                SettingsRepository.Save(settings);
            });
        }

        private static Type TypeOfFile(string file)
        {
            return typeof(MarcelloDatabase).Assembly.GetType(Path.GetFileNameWithoutExtension(file));
        }

        /// <summary>
        /// The entity's Limiter, such as "EASY==SETTINGS==EASY"; a type without one gets its name
        /// in that form.
        /// </summary>
        private static string LimiterOf(Type type)
        {
            return type.GetField("Limiter")?.GetValue(null) as string ?? $"EASY=={type.Name.ToUpperInvariant()}==EASY";
        }

        #endregion

        #region Files and keys

        private string FileOf(Type type)
        {
            return Path.Combine(_folder, type.FullName + ".json");
        }

        private JObject Collection(Type type)
        {
            if (!_collections.TryGetValue(type, out var collection))
            {
                var file = FileOf(type);
                collection = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
                _collections[type] = collection;
            }

            return collection;
        }

        private void Write(Type type, JObject collection)
        {
            var file = FileOf(type);
            var tempFile = file + ".tmp";
            File.WriteAllText(tempFile, collection.ToString(Formatting.Indented));
            File.Move(tempFile, file, true);
        }

        private static string KeyOfItem(object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            var idProperty = item.GetType().GetProperty("ID", BindingFlags.Public | BindingFlags.Instance);
            if (idProperty == null)
            {
                throw new InvalidOperationException($"{item.GetType().Name} hat keine ID");
            }

            var key = KeyOf(idProperty.GetValue(item));
            if (key == null)
            {
                throw new InvalidOperationException($"{item.GetType().Name} hat keine ID");
            }

            return key;
        }

        /// <summary>
        /// Guids are compared in their "D" form, whether they come as Guid or as text.
        /// </summary>
        private static string KeyOf(object id)
        {
            if (id == null)
            {
                return null;
            }

            if (id is Guid guid)
            {
                return guid.ToString("D");
            }

            var text = EasyConvert.ToString(id);
            return Guid.TryParse(text, out guid) ? guid.ToString("D") : text;
        }

        #endregion
    }
}
