namespace BraraNo.Shared.BL
{
    using Newtonsoft.Json;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Provides some overall functions of the whole app, including getting and setting things to database
    /// </summary>
    public class Settings : EasyBaseClass, Contracts.IMarcelloDbEntity
    {
        #region Limiter

        /// <summary>
        /// Limiter of the settings entries. Return: "EASY==SETTINGS==EASY".
        /// </summary>
        public const string Limiter = "EASY==SETTINGS==EASY";

        #endregion Limiter

        #region CCU

        /// <summary>
        /// Gets or sets a value indicating whether database got updated
        /// </summary>
        public bool DatabaseUpgraded { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether database got backuped
        /// </summary>
        public bool DatabaseBackuped { get; set; }

        /// <summary>
        /// Gets or sets the settings entitiy id
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// Gets or sets the CCU
        /// </summary>
        public CCU Ccu { get; set; }

        /// <summary>
        /// Gets or sets the CloudMatic ID
        /// </summary>
        [Obsolete]
        public int CloudMaticId { get; set; }

        /// <summary>
        /// Gets or sets the username for the CLoudMatic
        /// </summary>
        [Obsolete]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password for the CLoudMatic
        /// </summary>
        [Obsolete]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to login automatically
        /// </summary>
        [Obsolete]
        public bool AutoLogin { get; set; }

        #endregion CCU

        /// <summary>
        /// Gets or sets the type of use
        /// </summary>
        public int TypeOfUse { get; set; }

        /// <summary>
        /// Gets or sets the HttpListener port
        /// </summary>
        public int HttpListenerPort { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether xmlrpc should be restarted
        /// </summary>
        public bool NeedRestartXmlRpc { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether webview should be reloaded
        /// </summary>
        public bool NeedRefreshWebView { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is developer
        /// </summary>
        public bool Developer { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user used the v3 so no auto updates
        /// </summary>
        public bool UserChosenV3 { get; set; } = false;

        #region Local

        /// <summary>
        /// Gets or sets the current notification badge icon
        /// </summary>
        public int CurrentBadgeNo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether smart home should be shown in fullscreen
        /// </summary>
        public bool SmartHomeFullScreen { get; set; }

        #region Legacy

        /// <summary>
        /// Gets or sets Smarthome Host of local cloudmatic installation
        /// </summary>
        [Obsolete]
        public string LocalCloudMaticSmartHomeHost { get; set; }

        /// <summary>
        /// Gets or sets local cloudmatic ID
        /// </summary>
        [Obsolete]
        public int LocalCloudMaticSmartCmId { get; set; }

        /// <summary>
        /// Gets or sets the username for the local cloudmatic installation
        /// </summary>
        [Obsolete]
        public string LocalCloudMaticUsername { get; set; }

        /// <summary>
        /// Gets or sets the password for the local cloudmatic installation
        /// </summary>
        [Obsolete]
        public string LocalCloudMaticPassword { get; set; }

        /// <summary>
        /// Gets or sets Smarthome Username of local cloudmatic installation
        /// </summary>
        [Obsolete]
        public string LocalCloudMaticSmartHomeUsername { get; set; }

        /// <summary>
        /// Gets or sets Smarthome Password of local cloudmatic installation
        /// </summary>
        [Obsolete]
        public string LocalCloudMaticSmartHomePassword { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is local installation active
        /// </summary>
        [Obsolete]
        public bool IsLocalInstallationActive { get; set; }

        #endregion Legacy

        /// <summary>
        /// Gets or sets a value indicating whether the smart home configuration got migrated
        /// </summary>
        public bool SmartHomeConfigurationMigrated { get; set; }

        /// <summary>
        /// Gets or sets the active configuration
        /// </summary>
        public Guid ActiveSmartHomeConfigurationId { get; set; }

        #region Computed

        /// <summary>
        /// Gets a value indicating whether a smart home configuration is active
        /// </summary>
        [JsonIgnore]
        public bool IsSmartHomeConfigurationActive => this.ActiveSmartHomeConfigurationId != Guid.Empty;

        #endregion

        #endregion

        #region Computed Properties

        /// <summary>
        /// Gets XMLRPC url
        /// </summary>
        public string CcuXmlRpcUrl
        {
            get
            {
                // Unlike CcuUrl, there is no fallback to the selected unit here. With Ccu null,
                // the result stays empty until something sets Ccu.
                if (this.Ccu != null)
                {
                    return $"http://{this.Ccu.IP}:2001/";
                }

                // Callers test for an empty string, not for null.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets CCU url (http://IP_ADDRESS/)
        /// </summary>
        public string CcuUrl
        {
            // Reading this has a side effect. When Ccu is null it is filled from
            // CustomClass.GetInstance().SelectedCcu, so CcuXmlRpcUrl can switch from empty to a
            // URL after CcuUrl has been read once.
            get
            {
                // There is no JsonIgnore here. Newtonsoft.Json therefore reads this getter when it
                // serializes the settings, and serializing can set Ccu as well.
                if (this.Ccu == null)
                {
                    if (CustomClass.GetInstance().SelectedCcu != null)
                    {
                        this.Ccu = CustomClass.GetInstance().SelectedCcu;
                    }
                    else
                    {
                        // There is neither a stored nor a selected unit. The result is empty, not
                        // null, and Ccu stays null.
                        return string.Empty;
                    }
                }

                // The URL comes from the unit itself. This class adds no scheme or port to it.
                return this.Ccu.CcuUrl;
            }
        }

        /// <summary>
        /// Gets or sets the EasyCustomConfig
        /// </summary>
        public CustomClass EasyConfigCustomClass { get; set; }

        /// <summary>
        /// Gets or sets the push data
        /// </summary>
        public EasyPushData PushData { get; set; }

        /// <summary>
        /// Gets a value indicating whether the push data is available
        /// </summary>
        public bool PushDataAvailable
        {
            // This is also serialized by Newtonsoft.Json because it has no JsonIgnore. Having no
            // setter, it is not restored on deserialization and is recomputed on each read.
            get
            {
                if (this.PushData == null)
                    return false;
                // An id of zero or below counts as missing push data.
                if (EasyConvert.ToInt32(this.PushData.CloudMaticId) <= 0)
                    return false;
                // An empty username also makes the data incomplete. The password and the flags are
                // not checked.
                if (EasyConvert.ToString(this.PushData.CloudMaticUsername).Length <= 0)
                    return false;
                return true;
            }
        }

        public bool PushDataMigrated { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether local autochoose connection is active
        /// </summary>
        [Obsolete]
        public bool LocalAutoChooseConnection { get; set; } = true;

        #endregion Computed Properties
    }

    /// <summary>
    /// This holds the push-notification account for the settings. PushDataAvailable treats it as
    /// complete only with a positive CloudMaticId and a non-empty CloudMaticUsername.
    /// </summary>
    public class EasyPushData
    {
        public int CloudMaticId { get; set; }
        public string CloudMaticUsername { get; set; }
        public string CloudMaticPassword { get; set; }
        public bool PushMessagesActivated { get; set; }
        public bool GroupPushMessages { get; set; }
        public string DeviceUniqueTag { get; set; }
        public bool IsRegisterDataAlreadySentToEasyServer { get; set; }
    }
}
