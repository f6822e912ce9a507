/*
 * Runs the cloud-facing client code against a CloudServer started on a free local port and seeded
 * with the shared test Data, so logins, push registration, message posting and fetching all go
 * over local HTTP. xUnit builds a new instance for each test, so every test gets its own data
 * folder and server. The constructor points EssentialSettings.EasyServerUrl at that server before
 * any client call, and Dispose stops the server when the test ends.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BraraNo.Droid;
using BraraNo.Servers;
using BraraNo.Shared.BL;
using BraraNo.Shared.DAL;
using BraraNo.Shared.Services;
using Xunit;
using static BraraNo.Tests.TestSupport;

namespace BraraNo.Tests
{
    public class CloudTests : IDisposable
    {
        readonly CloudServer _server;
        readonly string _url;

        public CloudTests()
        {
            // A fresh folder for each test keeps the settings and stored messages of one test away
            // from the next.
            UseDataFolder(TempDir("CloudTests"));

            var port = FreePort();
            _server = new CloudServer(port, Data);
            _url = $"http://127.0.0.1:{port}/";
            // The client calls made in the tests reach this server through this setting, so it is
            // set in the constructor before any test body runs.
            EssentialSettings.EasyServerUrl = _url;
        }

        public void Dispose() => _server.Dispose();

        [Fact]
        public async Task Refused_logins_give_the_exceptions_the_screens_expect()
        {
            // A correct login returns without throwing. The refused logins below are told apart by
            // their exception type and StatusCode.
            await EasyPushServerApi.CheckSmartHomeLoginDataAsync(1001, "anna", "sonne42");

            var wrongPassword = await Assert.ThrowsAsync<EasyPushServerApi.GeneralErrorException>(() => EasyPushServerApi.CheckSmartHomeLoginDataAsync(1001, "anna", "falsch"));
            Assert.Equal(-2, wrongPassword.StatusCode);
            var unknownId = await Assert.ThrowsAsync<EasyPushServerApi.GeneralErrorException>(() => EasyPushServerApi.CheckSmartHomeLoginDataAsync(4711, "anna", "sonne42"));
            Assert.Equal(-1, unknownId.StatusCode);

            // The push login reports a refusal as LoginFailedException with a fixed German message
            // rather than a status code.
            var push = await Assert.ThrowsAsync<EasyPushServerApi.LoginFailedException>(() => EasyPushServerApi.CheckLoginDataAsync(1002, "bernd", "falsch"));
            Assert.Equal("Der Login ist fehlgeschlagen", push.Message);
        }

        [Fact]
        public async Task Registered_device_fetches_the_posted_messages_once_and_unregisters()
        {
            // Registration needs an initialized Firebase app and the stored account. Clearing
            // DeviceUniqueTag makes the asserts below check a tag that RegisterPush produced.
            Firebase.FirebaseApp.InitializeApp(Android.App.Application.Context);
            EssentialSettings.CloudMaticId = 1001;
            EssentialSettings.CloudMaticUsername = "anna";
            EssentialSettings.CloudMaticPassword = "sonne42";
            EssentialSettings.PushMessagesActivated = true;
            EssentialSettings.DeviceUniqueTag = "";

            Assert.True(await RegistrationHelper.RegisterPush(null));
            var tag = EssentialSettings.DeviceUniqueTag;
            Assert.StartsWith("GCM-", tag);
            Assert.True(EssentialSettings.IsRegisterDataAlreadySentToEasyServer);

            // One post is addressed by the device tag and one by account credentials with an empty
            // title. A result of 0 is the accepted case.
            Assert.Equal(0, await PushSendAsync(_url, $"{{\"apiKey\":\"{tag}\",\"title\":\"Rauch\",\"message\":\"Rauch erkannt\"}}"));
            Assert.Equal(0, await PushSendAsync(_url, "{\"cloudMaticId\":1001,\"username\":\"anna\",\"password\":\"sonne42\",\"title\":\"\",\"message\":\"Hallo\"}"));

            // Fetching twice still stores only two messages, so a second fetch adds no duplicates.
            await PushMessage.GetAndStoreMissedPushMessagesFromServer();
            await PushMessage.GetAndStoreMissedPushMessagesFromServer();
            var stored = PushMessageRepository.GetAll().ToList();
            Assert.Equal(new[] { "Hallo", "Rauch erkannt" }, stored.Select(x => x.Message));
            // The post with an empty title is stored with CloudMatic as its title.
            Assert.Equal(new[] { "CloudMatic", "Rauch" }, stored.Select(x => x.EventTitle));

            await RegistrationHelper.UnRegisterPush(null);
            Assert.False(EssentialSettings.IsRegisterDataAlreadySentToEasyServer);
            // After unregistering, a post to the old tag returns -1.
            Assert.Equal(-1, await PushSendAsync(_url, $"{{\"apiKey\":\"{tag}\",\"title\":\"x\",\"message\":\"y\"}}"));
        }
    }
}
