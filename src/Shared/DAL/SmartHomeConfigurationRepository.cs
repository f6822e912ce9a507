/*
 * Async repository for SmartHomeConfiguration records, reached through the lazily created
 * singleton Current. MigrateIfNeeded turns the flat legacy fields of Settings into one
 * configuration, marks it active and records in Settings that migration happened.
 * CheckActiveConfiguration then makes sure the active id resolves to a stored configuration,
 * falling back to the id in EssentialSettings and finally to the first stored configuration.
 * Running migration first gives the check a configuration to find.
 */
using BraraNo.Shared.BL;
using BraraNo.Shared.DL;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace BraraNo.Shared.DAL
{
    public class SmartHomeConfigurationRepository
    {
        private static SmartHomeConfigurationRepository _instance = null;

        /// <summary>
        /// Creates the instance on first access and reuses it afterwards.
        /// </summary>
        public static SmartHomeConfigurationRepository Current => _instance = _instance ?? new SmartHomeConfigurationRepository();

        private SmartHomeConfigurationRepository()
        {

        }

        public async Task<SmartHomeConfiguration> Get(object id)
        {
            return await MarcelloDatabase.Instance.GetItemAsync<SmartHomeConfiguration>(id);
        }

        public async Task<IEnumerable<SmartHomeConfiguration>> GetAll()
        {
            return await MarcelloDatabase.Instance.GetItemsAsync<SmartHomeConfiguration>();
        }

        public async Task Save(SmartHomeConfiguration item)
        {
            await MarcelloDatabase.Instance.SaveItemAsync<SmartHomeConfiguration>(item);
        }

        public async Task Delete(SmartHomeConfiguration item)
        {
            await MarcelloDatabase.Instance.DeleteItemAsync<SmartHomeConfiguration>(item);
        }

        public async Task MigrateIfNeeded(Settings settings = null)
        {
            try
            {
                // Settings are loaded only when the caller passed none; an already-migrated flag
                // ends the method without writing anything.
                settings = settings ?? await SettingsRepository.GetAsync(false);
                if(settings.SmartHomeConfigurationMigrated)
                {
                    return;
                }

                // A configuration is created only when the legacy settings hold a cloud or local
                // id and no configuration is already active.
                if(settings.CloudMaticId > 0 || settings.LocalCloudMaticSmartCmId > 0)
                {
                    if(!settings.IsSmartHomeConfigurationActive)
                    {
                        var shc = new SmartHomeConfiguration()
                        {
                            ID = Guid.NewGuid(),
                            IsLocalConnectionActive = settings.IsLocalInstallationActive,
                            Name = "SmartHome Konfiguration",
                        };

                        shc.Local.UseCloudMaticWhenLocalNotReachable = settings.LocalAutoChooseConnection;
                        shc.Local.Host = settings.LocalCloudMaticSmartHomeHost;
                        shc.Local.Username = settings.LocalCloudMaticSmartHomeUsername;
                        shc.Local.Password = settings.LocalCloudMaticSmartHomePassword;
                        shc.Local.CloudMatic.Id = settings.LocalCloudMaticSmartCmId;
                        shc.Local.CloudMatic.Username = settings.LocalCloudMaticUsername;
                        shc.Local.CloudMatic.Password = settings.LocalCloudMaticPassword;

                        shc.CloudMatic.Id = settings.CloudMaticId;
                        shc.CloudMatic.Username = settings.Username;
                        shc.CloudMatic.Password = settings.Password;
                        shc.CloudMatic.IsAutoLoginActivated = settings.AutoLogin;

                        // The active id is set on settings before the new configuration is saved,
                        // and is persisted together with the migrated flag below.
                        settings.ActiveSmartHomeConfigurationId = shc.ID;
                        await Save(shc);
                    }
                }

                // The flag is set even when nothing was created, so migration runs once; an
                // exception anywhere skips this save, leaving the flag unset so the next call
                // retries.
                settings.SmartHomeConfigurationMigrated = true;
                await SettingsRepository.SaveAsync(settings);
            }
            catch (Exception)
            {
            }
        }

        public async Task CheckActiveConfiguration()
        {
            // Read outside the try, so a failure loading settings propagates to the caller.
            var settings = await SettingsRepository.GetAsync(false);
            try
            {
                var active = await Get(settings.ActiveSmartHomeConfigurationId);
                if (active == null)
                {
                    var activeEssentials = EssentialSettings.ActiveSmartHomeConfigurationId;
                    // Both throws only route control to the fallback in the catch block. When the
                    // Essentials id resolves, Settings keeps its own id unchanged.
                    if(string.IsNullOrEmpty(activeEssentials) || activeEssentials == Guid.Empty.ToString())
                    {
                        throw new Exception("Active configuration not found in DB!");
                    }
                    else
                    {
                        active = await Get(activeEssentials);
                        if (active == null)
                        {
                            throw new Exception("Active essentials configuration not found in DB!");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                try
                {
                    // With no stored configuration firstId is null and nothing is saved; otherwise
                    // the first configuration becomes active and the usage type is set to
                    // CustomApp.
                    var firstId = EasyCrossHelper.VerifyGuid((await GetAll())?.FirstOrDefault()?.ID);
                    if (firstId != null)
                    {
                        settings.ActiveSmartHomeConfigurationId = firstId.Value;
                        settings.TypeOfUse = (int)TypeOfUsage.CustomApp;
                        await SettingsRepository.SaveAsync(settings);
                    }
                }
                catch (Exception ex)
                {
                    // Errors while choosing a fallback end here without reaching the caller.
                    var errors = new Dictionary<string, string>
                        {
                            { "SmartHomeConfiguration", $"Error setting active smarthome configuration!" }
                        };
                }
            }
        }
    }
}
