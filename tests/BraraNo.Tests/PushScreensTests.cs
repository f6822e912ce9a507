/*
 * Drives the push login and push messages screens through AppHost as a user would, against a
 * CloudServer on a free local port. Start writes the settings an earlier run would leave,
 * TypeOfUse 4 with optional old push data, and can also store the account in EssentialSettings.
 * Only after that does it start the app pointed at the server. WaitFor checks up to 100 times with
 * a host wait between checks, and on failure puts the screen dump into the assert message. Device
 * state is read through Device.Run or under a lock because the screens run on another thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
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
    /// <summary>The push screens, driven through the host as a user does, against the cloud stand-in.</summary>
    public class PushScreensTests : IDisposable
    {
        readonly string _dir = TempDir("PushScreens");
        readonly CloudServer _cloud;
        readonly string _url;
        readonly AppHost _host = new AppHost();

        public PushScreensTests()
        {
            var port = FreePort();
            _cloud = new CloudServer(port, Data);
            _url = $"http://127.0.0.1:{port}/";
        }

        public void Dispose()
        {
            Device.Reset();
            _cloud.Dispose();
        }

        /// <summary>The data an earlier run left (settings with TypeOfUse 4, optionally the push account), then the app started.</summary>
        void Start(EasyPushData oldPushData = null, bool storedAccount = false)
        {
            // The data folder is chosen here rather than in the constructor, so the settings
            // written next go into it.
            UseDataFolder(_dir);
            SettingsRepository.Save(new Settings { ID = Guid.NewGuid(), TypeOfUse = 4, PushData = oldPushData });
            if (storedAccount)
            {
                EssentialSettings.CloudMaticId = 1001;
                EssentialSettings.CloudMaticUsername = "anna";
                EssentialSettings.CloudMaticPassword = "sonne42";
            }
            _host.Start(_dir, _url);
        }

        void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
                _host.Wait(100);
            Assert.True(done(), _host.Screen());
        }

        static bool Shows<T>() => Device.Run(() => Device.Top) is T;

        static bool Toasted(string text)
        {
            // The lock guards the toast list, which the app may append to while the test reads it.
            lock (Device.Toasts) return Device.Toasts.Contains(text);
        }

        Task<int> SendToTagAsync(string tag) => PushSendAsync(_url, $"{{\"apiKey\":\"{tag}\",\"title\":\"T\",\"message\":\"M\"}}");

        [Fact]
        public async Task Push_login_with_good_data_registers_and_opens_the_messages_in_edit_mode_only_closes()
        {
            Start();
            WaitFor(Shows<PushLoginActivity>);
            _host.Do("type FieldEASYAccountID 1001");
            _host.Do("type FieldEASYAccountUsername anna");
            _host.Do("type FieldEASYAccountPassword sonne42");
            _host.Do("check checkBoxPrivacy on");
            _host.Do("tap buttonSaveChanges");

            // The wait also needs every dialog closed, not just the screen switched, before the
            // checks run.
            WaitFor(() => Shows<PushMessagesActivity>() && Device.Run(() => Device.Dialogs.Count == 0));
            Assert.True(Toasted("Erfolgreich am Push-Server registriert."));
            Assert.Contains("Keine Push-Nachrichten vorhanden", _host.Screen());
            var tag = EssentialSettings.DeviceUniqueTag;
            // The new tag is live at the server, so a post to it returns 0.
            Assert.Equal(0, await SendToTagAsync(tag));

            var messages = Device.Top;
            var stack = Device.Activities.Count;
            // Settings opens the login screen showing the API key. Saving there returns to the
            // same messages screen without adding an activity.
            Assert.Contains("\"API-KEY: " + tag + "\"", _host.Do("menu action_settings"));
            Assert.True(Shows<PushLoginActivity>());
            _host.Do("tap buttonSaveChanges");
            WaitFor(() => Device.Run(() => Device.Top) == messages);
            Assert.Equal(stack, Device.Activities.Count);

            // Closed and opened again, only the open screen listens for new messages.
            _host.Do("back");
            _host.Do("start PushMessagesActivity");
            // Reads the private static OnNewEntry delegate by reflection. A single handler after
            // reopening shows that the closed screen removed its own.
            var listeners = (Delegate)typeof(PushMessageRepository).GetField("OnNewEntry", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Assert.Single(listeners.GetInvocationList());
        }

        [Fact]
        public async Task Messages_are_listed_newest_first_after_a_resume_and_fetch_errors_are_shown()
        {
            // With the account stored, start registers and opens the messages screen directly.
            Start(storedAccount: true);
            WaitFor(() => Shows<PushMessagesActivity>() && EssentialSettings.IsRegisterDataAlreadySentToEasyServer && Device.Run(() => Device.Dialogs.Count == 0));
            Assert.Equal(0, await PushSendAsync(_url, "{\"cloudMaticId\":1001,\"username\":\"anna\",\"password\":\"sonne42\",\"title\":\"Rauch\",\"message\":\"Rauch erkannt\"}"));
            Assert.Equal(0, await PushSendAsync(_url, "{\"cloudMaticId\":1001,\"username\":\"anna\",\"password\":\"sonne42\",\"title\":\"Fenster\",\"message\":\"Fenster offen\"}"));

            // Opening settings and going back resumes the messages screen, which then fetches and
            // lists both messages.
            _host.Do("menu action_settings");
            Assert.True(Device.Run(() => Device.Top).Intent.GetBooleanExtra(PushLoginActivity.EDIT_MODE, false));
            _host.Do("back");
            WaitFor(() => _host.Screen().Contains("rows=2"));
            var screen = _host.Screen();
            // The later message, Fenster offen, is listed above Rauch erkannt.
            Assert.True(screen.IndexOf("\"Fenster offen\"") < screen.IndexOf("\"Rauch erkannt\""), screen);
            foreach (var m in PushMessageRepository.GetAll())
                Assert.Contains(string.Format("\"Am {0:d} um {1:T} Uhr\"", m.ServerDateReceived, m.ServerDateReceived), screen);

            // With the server stopped, the next resume shows the fetch error on screen.
            _cloud.Dispose();
            _host.Do("menu action_settings");
            _host.Do("back");
            WaitFor(() => _host.Screen().Contains("\"Fehler beim Abrufen der Nachrichten: "));
        }

        [Fact]
        public async Task Push_off_and_save_unregisters_at_the_server()
        {
            Start(storedAccount: true);
            WaitFor(() => Shows<PushMessagesActivity>() && EssentialSettings.IsRegisterDataAlreadySentToEasyServer && Device.Run(() => Device.Dialogs.Count == 0));
            var tag = EssentialSettings.DeviceUniqueTag;
            _host.Do("menu action_settings");
            // Switching push off sets the account code label to - and clears PushMessagesActivated
            // at once, before saving.
            Assert.Contains("labelPushAccountCode TextView \"-\"", _host.Do("check switchPushMessage off"));
            Assert.False(EssentialSettings.PushMessagesActivated);
            _host.Do("check checkBoxPrivacy on");
            _host.Do("tap buttonSaveChanges");

            // Saving with push off unregisters, so a later post to the tag returns -1.
            WaitFor(() => Toasted("Erfolgreich vom Push-Server abgemeldet."));
            Assert.Equal(-1, await SendToTagAsync(tag));
        }

        [Fact]
        public void Empty_fields_and_a_wrong_password_show_their_errors_on_the_fields()
        {
            Start();
            WaitFor(Shows<PushLoginActivity>);
            // Saving with nothing entered marks each field and asks for the privacy consent.
            var screen = _host.Do("tap buttonSaveChanges");
            Assert.Contains("error=\"Die CloudMatic ID darf nicht leer sein\"", screen);
            Assert.Contains("error=\"Der CloudMatic Benutzername darf nicht leer sein\"", screen);
            Assert.Contains("error=\"Das CloudMatic Passwort darf nicht leer sein\"", screen);
            Assert.Contains("labelError TextView \"Bitte die Datenschutzerklärung akzeptieren\"", screen);

            _host.Do("type FieldEASYAccountID 1002");
            _host.Do("type FieldEASYAccountUsername bernd");
            // Typing into the fields clears their errors.
            Assert.DoesNotContain("error=", _host.Do("type FieldEASYAccountPassword falsch"));
            _host.Do("check checkBoxPrivacy on");
            _host.Do("tap buttonSaveChanges");

            // Splitting on the message gives four parts when the error appears on all three
            // fields.
            WaitFor(() => _host.Screen().Split("error=\"Der Login ist fehlgeschlagen\"").Length == 4);
            Assert.True(Shows<PushLoginActivity>());
            // A failed login leaves the privacy acceptance unsaved.
            Assert.False(EssentialSettings.HasAcceptedPrivacySettings);
        }

        [Fact]
        public async Task Start_moves_old_push_data_registers_and_opens_the_messages_above_the_usage_choice()
        {
            // Old push data kept inside Settings, with its own account and tag.
            Start(new EasyPushData { CloudMaticId = 1002, CloudMaticUsername = "bernd", CloudMaticPassword = "regen17", PushMessagesActivated = true, GroupPushMessages = true, DeviceUniqueTag = "GCM-OLD-TAG-1" });

            WaitFor(() => Shows<PushMessagesActivity>() && EssentialSettings.IsRegisterDataAlreadySentToEasyServer && Device.Run(() => Device.Dialogs.Count == 0));
            // The messages screen opens above ChooseUsageActivity, which is second from the top of
            // the stack.
            Assert.IsType<ChooseUsageActivity>(Device.Activities[Device.Activities.Count - 2]);
            Assert.Equal(1002, EssentialSettings.CloudMaticId);
            Assert.Equal("bernd", EssentialSettings.CloudMaticUsername);
            Assert.True(EssentialSettings.GroupPushMessages);
            var settings = SettingsRepository.Get(false);
            // The data has moved to EssentialSettings: PushDataMigrated is set, PushData is
            // cleared, and the old tag is registered at the server.
            Assert.True(settings.PushDataMigrated);
            Assert.Null(settings.PushData);
            Assert.Equal(0, await SendToTagAsync("GCM-OLD-TAG-1"));
        }
    }
}
