using Android.App;
using BraraNo.Shared.DAL;
using BraraNo.Shared.Services;
using System.Threading.Tasks;

namespace BraraNo.Droid
{
    /// <summary>
    /// Registers this device at the push server under its tag (the API-KEY the smart-home scripts
    /// send to) with the Firebase token, the stored push account and the two push switches.
    /// </summary>
    public static class RegistrationHelper
    {
        /// <summary>
        /// False when nothing was registered: no push data, push switched off, no Firebase token
        /// yet, or the server refused or could not be reached. Callers retry once.
        /// </summary>
        public static async Task<bool> RegisterPush(Activity activity)
        {
            try
            {
                if (!EssentialSettings.PushDataAvailable || !EssentialSettings.PushMessagesActivated)
                    return false;

                var token = Firebase.Iid.FirebaseInstanceId.Instance.Token;
                if (string.IsNullOrWhiteSpace(token))
                    return false;

                // A new tag is made only once and then kept, so the API-KEY stays the same.
                var tag = EssentialSettings.PlatformSpecificTag;
                EssentialSettings.DeviceUniqueTag = tag;

                await EasyPushServerApi.RegisterDeviceAsync(tag, token,
                    EssentialSettings.GroupPushMessages,
                    EssentialSettings.CloudMaticId,
                    EssentialSettings.CloudMaticUsername,
                    EssentialSettings.CloudMaticPassword);

                EssentialSettings.IsRegisterDataAlreadySentToEasyServer = true;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Removes this device's tag at the push server. The tag itself is kept for a later
        /// registration. Errors are passed on to the caller.
        /// </summary>
        public static async Task UnRegisterPush(Activity activity)
        {
            var tag = EssentialSettings.DeviceUniqueTag;
            if (EssentialSettings.PushDataAvailable && !string.IsNullOrWhiteSpace(tag))
            {
                await EasyPushServerApi.UnregisterDeviceAsync(tag,
                    EssentialSettings.CloudMaticId,
                    EssentialSettings.CloudMaticUsername,
                    EssentialSettings.CloudMaticPassword);
            }

            EssentialSettings.IsRegisterDataAlreadySentToEasyServer = false;
        }
    }
}
