using System;
using System.Collections.Generic;
using System.Linq;
using AndroidStub;
using BraraNo.Droid;
using BraraNo.Host;
using BraraNo.Servers;
using BraraNo.Shared.BL;
using BraraNo.Shared.DAL;
using Xunit;
using static BraraNo.Tests.TestSupport;

namespace BraraNo.Tests
{
    /// <summary>The smart-home setup screens, driven through the host as a user does.</summary>
    public class SetupScreensTests : IDisposable
    {
        /// <summary>
        /// Resource name of the configurations list, used to tap a row by its index.
        /// </summary>
        const string ListId = "settings_smarthomeconfigurations_lstSmartHomeConfigurations";
        readonly string _dir = TempDir("Setup");
        readonly CloudServer _cloud;
        readonly int _port;
        readonly AppHost _host = new AppHost();

        public SetupScreensTests()
        {
            _port = FreePort();
            _cloud = new CloudServer(_port, Data);
        }

        public void Dispose()
        {
            Device.Reset();
            _cloud.Dispose();
        }

        /// <summary>Starts the app on a fresh data folder, waits for the usage choice, then stores the given configurations.</summary>
        void Start(params SmartHomeConfiguration[] stored)
        {
            // Configurations are saved only after the host has started on this folder and reached
            // the usage choice; Wait blocks on each async save.
            UseDataFolder(_dir);
            _host.Start(_dir, $"http://127.0.0.1:{_port}");
            Until(() => Device.Top is ChooseUsageActivity);
            foreach (var configuration in stored)
                SmartHomeConfigurationRepository.Current.Save(configuration).Wait();
        }

        /// <summary>
        /// Builds an unsaved configuration with the given name, cloud id and auto-login
        /// credentials.
        /// </summary>
        static SmartHomeConfiguration Stored(string name, int cloudId = 0)
        {
            var configuration = new SmartHomeConfiguration { ID = Guid.NewGuid(), Name = name };
            configuration.CloudMatic.Id = cloudId;
            configuration.CloudMatic.Username = "anna";
            configuration.CloudMatic.Password = "sonne42";
            configuration.CloudMatic.IsAutoLoginActivated = true;
            return configuration;
        }

        static T Top<T>() where T : Android.App.Activity => Assert.IsType<T>(Device.Top);

        static SmartHomeConfiguration Load(Guid id) => SmartHomeConfigurationRepository.Current.Get(id).Result;

        /// <summary>
        /// Looks up a text input layout on the top activity by its resource name, through
        /// Device.Run.
        /// </summary>
        static Google.Android.Material.TextField.TextInputLayout Field(string id) =>
            Device.Run(() => (Google.Android.Material.TextField.TextInputLayout)Device.Top.FindViewById(Device.ResourceId("id", id)));

        void OpenCredentials(SmartHomeConfiguration configuration)
        {
            _host.StartActivity("CloudmaticCloudActivity", new Dictionary<string, string> { ["SMARTHOME_CONFIGURATION_ID"] = configuration.ID.ToString() });
            // The id or user name field turning non-empty shows that the stored values have been
            // loaded into the screen.
            Until(() => Field("txtCloudMaticId").EditText.Text != "" || Field("txtCloudMaticUsername").EditText.Text != "");
        }

        [Fact]
        public void Configurations_list_asks_to_add_the_first_lists_by_name_and_opens_rows_for_editing()
        {
            // With no stored configuration, choosing smart-home use asks whether to add one. Yes
            // leads to the name-and-type screen, whose cloud button opens the credentials; two
            // Home presses step back to the list.
            Start();
            _host.Tap("btnUseSmartHome");
            Until(() => _host.Screen().Contains("Es sind noch keine SmartHome Konfigurationen vorhanden"));
            _host.Answer("Ja, hinzufügen");
            Top<ChooseCloudMaticType>();
            _host.Type("txtName", "Haus");
            _host.Tap("btnCloudInstallation");
            Until(() => Device.Top is CloudmaticCloudActivity);
            _host.Menu("home");
            _host.Menu("home");

            Top<SmartHomeConfigurationsActivity>();
            // Waits for the row and for any dialog to close, so the row tap is not made while a
            // dialog is showing.
            Until(() => _host.Screen().Contains("labelSmartHomeConfigurationName TextView \"Haus\"") && !_host.Screen().Contains("-- dialog"));
            _host.Row(ListId, 0);
            Until(() => _host.Screen().Contains("TextInputEditText \"Haus\""));
            _host.Menu("home");

            // The add item opens the name screen with the default name filled in.
            _host.Menu("action_setting_smarthomeconfigurations_add");
            Until(() => _host.Screen().Contains("TextInputEditText \"Neue Konfiguration\""));
            _host.Menu("home");
            _host.Menu("home");
            Top<ChooseUsageActivity>();
            // The whole walk must not have logged any error on the stub device.
            Assert.Empty(Device.Errors);
        }

        [Fact]
        public void Name_and_type_loads_saves_under_the_ID_and_delete_clears_the_active_ID()
        {
            // The configuration is made active in both stores, so the test can check that delete
            // clears both.
            var haus = Stored("Haus", 1001);
            Start(haus);
            var settings = SettingsRepository.Get();
            settings.ActiveSmartHomeConfigurationId = haus.ID;
            SettingsRepository.Save(settings);
            EssentialSettings.ActiveSmartHomeConfigurationId = haus.ID.ToString();

            _host.StartActivity("ChooseCloudMaticType", new Dictionary<string, string> { ["SMARTHOME_CONFIGURATION_ID"] = haus.ID.ToString() });
            Until(() => _host.Screen().Contains("TextInputEditText \"Haus\""));
            // An existing cloud configuration shows its cloud button with this background.
            Assert.Contains("btnCloudInstallation Button \"CLOUD INSTALLATION\" background=#FF1D71B8", _host.Screen());
            _host.Tap("btnHelp");
            Top<EasyHelpActivity>();
            _host.Back();

            // Clearing the name and continuing stores the default name under the same ID. The
            // credentials screen receives that ID as its extra.
            _host.Type("txtName", "");
            _host.Tap("btnCloudInstallation");
            Until(() => Device.Top is CloudmaticCloudActivity);
            Assert.Equal(haus.ID.ToString(), Device.Top.Intent.GetStringExtra("SMARTHOME_CONFIGURATION_ID"));
            Assert.Equal("Neue Konfiguration", Load(haus.ID).Name);
            _host.Menu("home");

            // Delete asks by the current name. It then removes the configuration and resets the
            // active ID: to Guid.Empty in the repository and to an empty string in the essential
            // settings.
            _host.Menu("btnDelete");
            Assert.Contains("Möchten Sie die Konfiguration Neue Konfiguration wirklich löschen?", _host.Screen());
            _host.Answer("Ja, löschen");
            Until(() => !(Device.Top is ChooseCloudMaticType));
            Assert.Null(Load(haus.ID));
            Assert.Equal(Guid.Empty, SettingsRepository.Get().ActiveSmartHomeConfigurationId);
            Assert.Equal("", EssentialSettings.ActiveSmartHomeConfigurationId);
        }

        [Fact]
        public void Good_cloud_credentials_are_stored_made_active_and_open_the_smart_home_screen()
        {
            Start();
            _host.StartActivity("ChooseCloudMaticType");
            _host.Type("txtName", "Haus");
            _host.Tap("btnCloudInstallation");
            Until(() => Device.Top is CloudmaticCloudActivity);
            var id = Guid.Parse(Device.Top.Intent.GetStringExtra("SMARTHOME_CONFIGURATION_ID"));
            // Auto-login starts on. Switching it off disables the user name edit text and the
            // password layout; it is then switched back on for the save.
            Assert.Contains("switchAutoLogin Switch \"\" [on]", _host.Screen());
            _host.Check("switchAutoLogin", false);
            Assert.True(Device.Run(() => !Field("txtCloudMaticUsername").EditText.Enabled && !Field("txtCloudMaticPassword").Enabled));
            _host.Check("switchAutoLogin", true);

            _host.Type("txtCloudMaticId", "1001");
            _host.Type("txtCloudMaticUsername", "anna");
            _host.Type("txtCloudMaticPassword", "sonne42");
            _host.Check("checkBoxPrivacy", true);
            _host.Tap("btnSave");
            Until(() => Device.Top is CloudMaticSmartHomeActivity);

            var stored = Load(id);
            Assert.Equal(("Haus", 1001, "anna", "sonne42", true, false),
                (stored.Name, stored.CloudMatic.Id, stored.CloudMatic.Username, stored.CloudMatic.Password, stored.CloudMatic.IsAutoLoginActivated, stored.IsLocalConnectionActive));
            Assert.Equal(id, SettingsRepository.Get().ActiveSmartHomeConfigurationId);
            Assert.Equal(id.ToString(), EssentialSettings.ActiveSmartHomeConfigurationId);
            Assert.True(EssentialSettings.HasAcceptedPrivacySettings);

            // Editing shows the stored values; Home leaves without saving.
            OpenCredentials(stored);
            Assert.Equal(("1001", "anna", "sonne42"), Device.Run(() => (Field("txtCloudMaticId").EditText.Text, Field("txtCloudMaticUsername").EditText.Text, Field("txtCloudMaticPassword").EditText.Text)));
            _host.Type("txtCloudMaticUsername", "bernd");
            _host.Menu("home");
            Top<CloudMaticSmartHomeActivity>();
            // The changed user name was only typed, never saved, so the stored one stays.
            Assert.Equal("anna", Load(id).CloudMatic.Username);
        }

        [Fact]
        public void Validation_shows_each_rule_and_a_refused_login_stores_nothing()
        {
            var garten = Stored("Garten");
            Start(garten);
            OpenCredentials(garten);
            // With an empty id and user name, a password of one space and privacy unchecked, all
            // three field errors and the privacy label show at once. The single space counts as
            // empty.
            _host.Type("txtCloudMaticUsername", "");
            _host.Type("txtCloudMaticPassword", " ");
            _host.Tap("btnSave");
            var screen = _host.Screen();
            Assert.Contains("error=\"Die CloudMatic ID darf nicht leer sein\"", screen);
            Assert.Contains("error=\"Der CloudMatic Benutzername darf nicht leer sein\"", screen);
            Assert.Contains("error=\"Das CloudMatic Passwort darf nicht leer sein\"", screen);
            Assert.Contains("lblError TextView \"Bitte die Datenschutzerklärung akzeptieren\"", screen);

            // Without auto-login, user name and password are not required.
            _host.Type("txtCloudMaticPassword", "");
            _host.Check("switchAutoLogin", false);
            _host.Tap("btnSave");
            screen = _host.Screen();
            Assert.Contains("error=\"Die CloudMatic ID darf nicht leer sein\"", screen);
            // Removing the id error from the screen text must leave no other required-field error,
            // which shows that user name and password are no longer checked.
            Assert.DoesNotContain("darf nicht leer sein\"", screen.Replace("error=\"Die CloudMatic ID darf nicht leer sein\"", ""));

            _host.Check("switchAutoLogin", true);
            _host.Type("txtCloudMaticId", "1002");
            _host.Type("txtCloudMaticUsername", "bernd");
            _host.Type("txtCloudMaticPassword", "falsch");
            _host.Check("checkBoxPrivacy", true);
            _host.Tap("btnSave");
            Until(() => Field("txtCloudMaticPassword").Error == "Der Login ist fehlgeschlagen");
            Top<CloudmaticCloudActivity>();
            Assert.Equal(0, Load(garten.ID).CloudMatic.Id);
            Assert.Equal(Guid.Empty, SettingsRepository.Get().ActiveSmartHomeConfigurationId);
            Assert.False(EssentialSettings.HasAcceptedPrivacySettings);
        }
    }
}
