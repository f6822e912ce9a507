/*
 * Exposes app-wide settings as static properties persisted through Xamarin.Essentials Preferences.
 * Each property stores under its own name plus the suffix Key, so renaming a property changes its
 * key and earlier saved values are no longer read; each getter supplies a default when nothing is
 * stored. PushDataAvailable and PlatformSpecificTag are derived from stored values and are never
 * written.
 */
using System;
using Xamarin.Essentials;

namespace BraraNo.Shared.DAL
{
    public static class EssentialSettings
    {
        public static string ActiveSmartHomeConfigurationId
        {
            set { Preferences.Set($"{nameof(ActiveSmartHomeConfigurationId)}Key", value); }
            // An empty string means no id was stored; CheckActiveConfiguration also treats the
            // empty Guid's string form as unset.
            get { return Preferences.Get($"{nameof(ActiveSmartHomeConfigurationId)}Key", ""); }
        }

        public static bool UserChosenV3
        {
            set { Preferences.Set($"{nameof(UserChosenV3)}Key", value); }
            get { return Preferences.Get($"{nameof(UserChosenV3)}Key", false); }
        }

        public static int CloudMaticId
        {
            set { Preferences.Set($"{nameof(CloudMaticId)}Key", value); }
            get { return Preferences.Get($"{nameof(CloudMaticId)}Key", 0); }
        }
        public static string CloudMaticUsername
        {
            set { Preferences.Set($"{nameof(CloudMaticUsername)}Key", value); }
            get { return Preferences.Get($"{nameof(CloudMaticUsername)}Key", ""); }
        }
        public static string CloudMaticPassword
        {
            set { Preferences.Set($"{nameof(CloudMaticPassword)}Key", value); }
            get { return Preferences.Get($"{nameof(CloudMaticPassword)}Key", ""); }
        }

        public static string DeviceUniqueTag
        {
            set { Preferences.Set($"{nameof(DeviceUniqueTag)}Key", value); }
            get { return Preferences.Get($"{nameof(DeviceUniqueTag)}Key", ""); }
        }

        public static bool PushMessagesActivated
        {
            set { Preferences.Set($"{nameof(PushMessagesActivated)}Key", value); }
            // Defaults to true, so push messages count as activated until explicitly turned off.
            get { return Preferences.Get($"{nameof(PushMessagesActivated)}Key", true); }
        }

        public static bool GroupPushMessages
        {
            set { Preferences.Set($"{nameof(GroupPushMessages)}Key", value); }
            get { return Preferences.Get($"{nameof(GroupPushMessages)}Key", false); }
        }

        public static bool IsRegisterDataAlreadySentToEasyServer
        {
            set { Preferences.Set($"{nameof(IsRegisterDataAlreadySentToEasyServer)}Key", value); }
            get { return Preferences.Get($"{nameof(IsRegisterDataAlreadySentToEasyServer)}Key", false); }
        }

        /// <summary>
        /// True only with a positive CloudMaticId and a non-empty CloudMaticUsername; for example
        /// id 0 gives false whatever the username.
        /// </summary>
        public static bool PushDataAvailable => (EssentialSettings.CloudMaticId > 0 && !string.IsNullOrEmpty(EssentialSettings.CloudMaticUsername));

        public static string PlatformSpecificTag
        {
            get
            {
                string platformSpecificTag = "";
                if (PushDataAvailable == false)
                    return ""; // No Push
                string PushClientTag = "NOP-";
                PushClientTag = "GCM-";
                // A blank DeviceUniqueTag yields the prefix plus a new uppercase Guid; nothing
                // here stores it, so each read returns a different tag until DeviceUniqueTag is
                // set.
                if (String.IsNullOrWhiteSpace(DeviceUniqueTag))
                {
                    platformSpecificTag = PushClientTag + Guid.NewGuid().ToString().ToUpper();
                }
                else if (!DeviceUniqueTag.Substring(0, 5).Contains(PushClientTag))
                {
                    // Only the first five characters are searched for the prefix: a stored tag
                    // ABC123 becomes GCM-ABC123, while GCM-ABC123 is returned unchanged.
                    platformSpecificTag = PushClientTag + DeviceUniqueTag;
                }
                else
                {
                    platformSpecificTag = DeviceUniqueTag;
                }
                return platformSpecificTag;
            }
        }

        // Cloud/push server; the default is the vendor's server.
        public static string EasyServerUrl
        {
            set { Preferences.Set($"{nameof(EasyServerUrl)}Key", value); }
            get { return Preferences.Get($"{nameof(EasyServerUrl)}Key", "https://push.vendor.example/"); }
        }

        // Start-package server (StartPackage.cs posts to its PackagesAPI.php); the default is the
        // server StartPackage.cs named.
        public static string StartPackageServerUrl
        {
            set { Preferences.Set($"{nameof(StartPackageServerUrl)}Key", value); }
            get { return Preferences.Get($"{nameof(StartPackageServerUrl)}Key", "https://packages.example/"); }
        }

        public static bool HasAcceptedPrivacySettings
        {
            set { Preferences.Set($"{nameof(HasAcceptedPrivacySettings)}Key", value); }
            // Defaults to false, so acceptance must be stored explicitly before this reads true.
            get { return Preferences.Get($"{nameof(HasAcceptedPrivacySettings)}Key", false); }
        }
    }
}
