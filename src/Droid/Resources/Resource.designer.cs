// Resource ids of the app, as Xamarin.Android generates them into Resource.designer.cs.
// Kept by hand in step with the XML under Resources/: one constant per file in anim/, drawable/,
// layout/, menu/, per <color>/<string> in values/, and per @+id/ in layout/ and menu/.
// Numbering: 0x7fKKNNNN, KK = kind (01 Animation, 02 Color, 03 Drawable, 04 Id, 05 Layout,
// 06 Menu, 07 String), NNNN = position in the kind, so all are distinct and none is a platform id.

namespace BraraNo.Droid
{
    public partial class Resource
    {
        public partial class Animation
        {
            public const int abc_fade_in = 0x7f010001;
            public const int abc_fade_out = 0x7f010002;
            public const int enter_from_right = 0x7f010003;
            public const int fadeinfast = 0x7f010004;
            public const int fadeinfaster = 0x7f010005;
            public const int fadeInOverride = 0x7f010006;
            public const int fadeoutfast = 0x7f010007;
            public const int fadeoutfaster = 0x7f010008;
            public const int fadeOutOverride = 0x7f010009;
            public const int leave_to_left = 0x7f01000a;
            public const int open_main = 0x7f01000b;
            public const int open_next = 0x7f01000c;
            public const int slide_in_left2 = 0x7f01000d;
            public const int slide_in_right = 0x7f01000e;
            public const int slide_out_left = 0x7f01000f;
            public const int slide_out_right2 = 0x7f010010;
        }

        public partial class Color
        {
            public const int colorPrimary = 0x7f020001;
            public const int colorSecondary = 0x7f020002;
        }

        public partial class Drawable
        {
            public const int easy_app_icon = 0x7f030001;
            public const int ic_fullscreen_exit_toggle_symbol = 0x7f030002;
            public const int ic_fullscreen_toggle_symbol = 0x7f030003;
            public const int ic_menu_symbol = 0x7f030004;
            public const int logo = 0x7f030005;
            public const int logo_round = 0x7f030006;
        }

        public partial class Id
        {
            public const int action_setting_smarthomeconfigurations_add = 0x7f040001;
            public const int action_settings = 0x7f040002;
            public const int balanceAmountDateLabel = 0x7f040003;
            public const int btnBack = 0x7f040004;
            public const int btnCloudInstallation = 0x7f040005;
            public const int btnDelete = 0x7f040006;
            public const int btnHelp = 0x7f040007;
            public const int btnLocalInstallation = 0x7f040008;
            public const int btnSave = 0x7f040009;
            public const int btnUsePush = 0x7f04000a;
            public const int btnUseSmartHome = 0x7f04000b;
            public const int buttonSaveChanges = 0x7f04000c;
            public const int checkBoxPrivacy = 0x7f04000d;
            public const int drawer_layout = 0x7f04000e;
            public const int EasyActionBarTitle = 0x7f04000f;
            public const int fab = 0x7f040010;
            public const int FieldEASYAccountID = 0x7f040011;
            public const int FieldEASYAccountPassword = 0x7f040012;
            public const int FieldEASYAccountUsername = 0x7f040013;
            public const int imgEasyIcon = 0x7f040014;
            public const int labelAccountError = 0x7f040015;
            public const int labelAccountPrivacyLink = 0x7f040016;
            public const int labelActivation = 0x7f040017;
            public const int labelError = 0x7f040018;
            public const int labelPushAccountCode = 0x7f040019;
            public const int labelPushMessage = 0x7f04001a;
            public const int labelPushMessageDate = 0x7f04001b;
            public const int labelPushMessageTitle = 0x7f04001c;
            public const int labelSmartHomeConfigurationName = 0x7f04001d;
            public const int labelSwitchPushMessage = 0x7f04001e;
            public const int lblAccount = 0x7f04001f;
            public const int lblAutoLogin = 0x7f040020;
            public const int lblCopyright = 0x7f040021;
            public const int lblError = 0x7f040022;
            public const int lblInfo1 = 0x7f040023;
            public const int lblInfo2 = 0x7f040024;
            public const int lblInfo3 = 0x7f040025;
            public const int lblInfo4 = 0x7f040026;
            public const int lblInfoHead = 0x7f040027;
            public const int lblPrivacy = 0x7f040028;
            public const int lblTitleBelow = 0x7f040029;
            public const int lblTitleTop = 0x7f04002a;
            public const int listViewItems = 0x7f04002b;
            public const int main_logo = 0x7f04002c;
            public const int menu_refresh = 0x7f04002d;
            public const int my_custom_toolbar = 0x7f04002e;
            public const int nav_add_shortcut = 0x7f04002f;
            public const int nav_cloudmatic_push = 0x7f040030;
            public const int nav_configurations = 0x7f040031;
            public const int nav_easy_push = 0x7f040032;
            public const int nav_remove_shortcuts = 0x7f040033;
            public const int nav_settings = 0x7f040034;
            public const int nv_navigationview = 0x7f040035;
            public const int settings_smarthomeconfigurations_lstSmartHomeConfigurations = 0x7f040036;
            public const int switchAutoLogin = 0x7f040037;
            public const int switchGroupPushMessage = 0x7f040038;
            public const int switchPushMessage = 0x7f040039;
            public const int toolbar = 0x7f04003a;
            public const int toolbar_progress = 0x7f04003b;
            public const int toolbar_title = 0x7f04003c;
            public const int tvHeader = 0x7f04003d;
            public const int txtCloudMaticId = 0x7f04003e;
            public const int txtCloudMaticPassword = 0x7f04003f;
            public const int txtCloudMaticUsername = 0x7f040040;
            public const int txtName = 0x7f040041;
            public const int webview = 0x7f040042;
            public const int webViewUrl = 0x7f040043;
        }

        public partial class Layout
        {
            public const int Activity_PushLogin = 0x7f050001;
            public const int Activity_PushMessages = 0x7f050002;
            public const int activity_smart_home = 0x7f050003;
            public const int ChooseCloudMaticType = 0x7f050004;
            public const int ChooseUsageActivity = 0x7f050005;
            public const int CloudMaticInstallationGetCloudBasedCredentials = 0x7f050006;
            public const int custom_action_bar_title_with_icon = 0x7f050007;
            public const int ListviewItem_NoPushMessagesAvailable = 0x7f050008;
            public const int ListviewItem_PushMessages = 0x7f050009;
            public const int ListviewItem_SmartHomeConfiguration = 0x7f05000a;
            public const int nav_header = 0x7f05000b;
            public const int SettingsSmartHomeConfigurations = 0x7f05000c;
            public const int SpeakToUsActivity = 0x7f05000d;
            public const int webViewLayout = 0x7f05000e;
        }

        public partial class Menu
        {
            public const int AnlageMenu = 0x7f060001;
            public const int editablelistselectionmenu = 0x7f060002;
            public const int navigation_drawer = 0x7f060003;
            public const int setting_smarthomeconfiguration = 0x7f060004;
            public const int smarthome = 0x7f060005;
        }

        public partial class String
        {
            public const int app_name = 0x7f070001;
            public const int privacy_link = 0x7f070002;
        }
    }
}
