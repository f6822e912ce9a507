using System;
using System.Collections.Generic;
using System.IO;
using System.Json;
using System.Linq;
using BraraNo.Servers;
using BraraNo.Shared;
using BraraNo.Shared.BL;
using BraraNo.Shared.DAL;
using BraraNo.Shared.Enums;
using Xunit;
using static BraraNo.Tests.TestSupport;

namespace BraraNo.Tests
{
    public class StartPackageTests : IDisposable
    {
        readonly string _dir = TempDir("StartPackageTests");

        public StartPackageTests()
        {
            Directory.CreateDirectory(_dir);
            UseDataFolder(_dir);
        }

        public void Dispose()
        {
            var custom = CustomClass.GetInstance();
            custom.SelectedCcu = null;
            custom.SelectedDevice = null;
            custom.CustomersPackage = null;
        }

        /// <summary>
        /// Parses a one-key JSON object and returns that key with its value, the shape Map takes
        /// for room, channel and program.
        /// </summary>
        static KeyValuePair<string, JsonValue> Pair(string json) => ((JsonObject)JsonValue.Parse(json)).First();

        [Fact]
        public void Package_of_a_start_code_is_fetched_and_mapped_and_an_unknown_code_refused()
        {
            var port = FreePort();
            using var server = new PackageServer(port, Data);
            // The package server address in the essential settings must point at the local server
            // before the fetch.
            EssentialSettings.StartPackageServerUrl = $"http://127.0.0.1:{port}";

            var package = new StartPackage();
            package.Map(StartPackage.GetEasyPackageByStartcode("HAUS42"));

            Assert.Equal(("Musterhaus Licht und Sicherheit", "Startpaket für das Erdgeschoss", "2.1", "A1B2C3", "Erdgeschoss", true),
                (package.Info.Name, package.Info.Description, package.Info.EngineVersion, package.Info.AuthKey, package.Info.SubTitle, package.Info.PushAvailable));
            Assert.Equal(new[] { 5, 6, 7 }, package.Components.Select(c => c.ID));
            // Component order follows the package (5, 6, 7); the third component's edit-name maps
            // to null rather than false.
            Assert.Equal(new bool?[] { true, false, null }, package.Components.Select(c => c.EditNameAllowed));
            Assert.Equal(("HM-LC-Sw1-Pl", "4047976057887", "Licht", 2, "Licht"), (package.Components[0].Type, package.Components[0].EAN, package.Components[0].Gewerk, package.Components[0].RoomId, package.Components[0].SuffixChn1));
            Assert.Equal((5, "Flurlicht"), (package.Components[1].ComponenIdToAddToThisGroup, package.Components[1].GroupName));
            var link = Assert.Single(package.DirectLinks);
            Assert.Equal((1, 6, 1, 5, 1, "Taster schaltet Licht"), (link.ID, link.SourceComponentId, link.SourceComponentChannel, link.TargetComponentId, link.TargetComponentChannel, link.Name));

            Assert.Equal(2, package.Dialogs.Count);
            var dialog = package.Dialogs[0];
            Assert.Equal((1, StartPackageDialogActionType.Anlernen, "Schaltaktor anlernen", true, 1), (dialog.ID, dialog.Action, dialog.Title, dialog.ShowDialog, dialog.ScriptId));
            Assert.Equal(new[] { "Weiter", "Abbrechen" }, dialog.Labels.Select(l => l.Name));
            Assert.Equal(new int?[] { 2, null }, dialog.Labels.Select(l => l.JumpToStartPackageDialogId));
            // The back image bytes equal the image file in the server's data; a dialog without an
            // overlay gets null.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Data, "packages", "images", "anlernen.png")), dialog.BackImage);
            Assert.Null(dialog.OverlayImage);
            Assert.Equal((StartPackageDialogActionType.Abschluss, false), (package.Dialogs[1].Action, package.Dialogs[1].ShowDialog));

            Assert.Equal(new[] { "Anwesenheit melden", "Flurlicht an" }, package.Scripts.Select(s => s.Name));
            // Script text keeps its placeholders; they are filled by GetReplacedScriptString.
            Assert.Equal("dom.GetObject(<<%Anwesenheit.SYSVAR%>>).State(true);", package.Scripts[0].Text);
            Assert.Equal(new[] { "1 Licht", "2 Sicherheit" }, package.Gewerke.Select(g => g.ID + " " + g.Name));
            Assert.Equal((1, "2.29.22", "/etc/config/addons/www/easy"), (package.CCU.ID, package.CCU.MinFirmwareVersionRequired, package.CCU.FileMustExists1));
            Assert.Equal(new[] { "Hausname=Musterhaus", "Etagen=2", "Alarmzeit=22:00" }, package.Variables.Select(v => v.Name + "=" + v.Value));

            // An unknown start code throws a plain Exception carrying this fixed message.
            var refused = Assert.Throws<Exception>(() => StartPackage.GetEasyPackageByStartcode("UNBEKANNT"));
            Assert.Equal("Fehler beim Überprüfen des Startcodes: Startcode ungültig.", refused.Message);
        }

        [Fact]
        public void Script_placeholders_are_filled_from_device_package_push_data_and_unit()
        {
            // A unit whose switch channel carries the start package's "<device>.<suffix>" name.
            var ccuData = Path.Combine(_dir, "ccu");
            Directory.CreateDirectory(ccuData);
            // One device with one switch channel, whose STATE datapoint is 1202, and one system
            // variable with id 951.
            File.WriteAllText(Path.Combine(ccuData, "ccu.json"), @"{ ""interfaces"": [ { ""id"": 1007, ""name"": ""BidCos-RF"" } ], ""programs"": [],
  ""devices"": [ { ""id"": 1200, ""address"": ""MEQ0234567"", ""name"": ""Schaltaktor Flur"", ""interface"": ""BidCos-RF"",
    ""channels"": [ { ""id"": 1201, ""address"": ""MEQ0234567:1"", ""name"": ""Schaltaktor Flur.Licht"", ""datapoints"": { ""STATE"": 1202 } } ] } ],
  ""systemVariables"": [ { ""id"": 951, ""name"": ""Anwesenheit"", ""type"": 2, ""value"": ""true"" } ] }");
            var port = FreePort();
            using var ccu = new CcuServer(port, ccuData);
            var custom = CustomClass.GetInstance();
            custom.SelectedCcu = new CCU { IP = $"127.0.0.1:{port}" };
            custom.SelectedDevice = new DeviceDescription { Name = "Neues Gerät", Address = "NEQ7654321" };
            custom.CustomersPackage = new StartPackage
            {
                Components = new List<StartPackageComponent>
                {
                    new StartPackageComponent { ID = 5, SuffixChn1 = "Licht", ConfiguratedDevice = new DeviceDescription { Name = "Schaltaktor Flur", Address = "MEQ0234567" } }
                }
            };
            EssentialSettings.CloudMaticId = 1001;
            EssentialSettings.CloudMaticUsername = "anna";
            // PUSHAPIKEY takes this tag; because it already carries the prefix, it is used
            // unchanged.
            EssentialSettings.DeviceUniqueTag = "GCM-4711";

            // Trace: a comes from the selected device, b from component 5, c and h from channel 1
            // of that device on the unit, e from the system variable. f stays because there is no
            // component 9, and the trailing escaped and real newlines are removed.
            var script = new StartPackageScript
            {
                Text = "a=<<%CURRENTDEVICE.ADDRESS%>>;b=<<%5.DEVICE.NAME%>>;c=<<%5.DEVICE.1.SENSORDP.STATE%>>;d=<<%PUSHAPIKEY%>>;e=<<%Anwesenheit.SYSVAR%>>;"
                    + "f=<<%9.DEVICE.NAME%>>;g=<<%5.DEVICE.2.SENSORDP.STATE%>>;h=<<%5.DEVICE.1.CHANNELID%>>;i=<<%5.DEVICE.2.CHANNELID%>>;j=<<%Unbekannt.SYSVAR%>>;\\n\n"
            };

            // A name the unit doesn't hold looks up as 0: CHANNELID and SYSVAR write it, SENSORDP stays.
            Assert.Equal("a=NEQ7654321;b=Schaltaktor Flur;c=1202;d=GCM-4711;e=951;f=<<%9.DEVICE.NAME%>>;g=<<%5.DEVICE.2.SENSORDP.STATE%>>;h=1201;i=0;j=0;",
                script.GetReplacedScriptString());
        }

        [Fact]
        public void Room_channel_and_program_json_is_mapped_onto_their_properties()
        {
            var room = new Room();
            // ${roomKitchen} is replaced by its text, and EnumInfo lands in Description.
            room.Map(Pair(@"{ ""room"": { ""ID"": 7, ""Name"": ""${roomKitchen}"", ""EnumInfo"": ""Erdgeschoss"" } }"));
            Assert.Equal((7, "Küche", "Erdgeschoss"), (room.ID, room.Name, room.Description));

            var channel = new Channel();
            // The string "26" is converted to int for ChannelType, and the unknown key Farbe does
            // not stop the map.
            channel.Map(Pair(@"{ ""channel"": { ""Name"": ""Licht Flur"", ""Address"": ""MEQ0234567:1"", ""ChnDirection"": 2, ""ChannelType"": ""26"", ""Farbe"": ""rot"" } }"));
            Assert.Equal(("Licht Flur", "MEQ0234567:1", 2, 26), (channel.Name, channel.Address, channel.ChnDirection, channel.ChannelType));

            var program = new BraraNo.Shared.BL.Program();
            // The JSON ID goes to CcuId as a string, leaving the Guid ID empty.
            program.Map(Pair(@"{ ""program"": { ""ID"": ""1401"", ""Name"": ""Licht Flur aus"", ""Active"": true } }"));
            Assert.Equal(("1401", Guid.Empty, "Licht Flur aus", true), (program.CcuId, program.ID, program.Name, program.Active));
        }

        [Fact]
        public void Ean_and_device_type_find_the_first_matching_entry()
        {
            Assert.Equal(15, EANTeileMapping.GetByEAN("4047976030385").ID);
            Assert.Equal(3, EANTeileMapping.GetByDeviceType("HM-PB-6-WM55").ID);
            Assert.Equal(19, EANTeileMapping.GetByDeviceType("HM-LC-BI1PBU-FM").ID);
            // Lookups match exactly, so a leading space finds nothing and gives null.
            Assert.Null(EANTeileMapping.GetByEAN(" 4047976030385"));
        }

        [Fact]
        public void A_failing_key_or_element_is_skipped_and_the_rest_still_maps()
        {
            // Keys are matched ignoring case. Within Komponenten, only the first element is kept,
            // with its Name mapped although Suffix-Chn51 fails; the bare number 42 is skipped. The
            // unconvertible Gewerk-ID leaves the ID at 0 while the Name still maps.
            var package = new StartPackage();
            package.Map(JsonValue.Parse(@"{ ""Komponenten"": [ { ""ID"": 1, ""Suffix-Chn51"": ""x"", ""Name"": ""A"" }, 42, { ""ID"": 3 } ],
                ""gewerke"": [ { ""Gewerk-ID"": ""x"", ""Name"": ""Licht"" } ], ""VARIABLEN"": [ { ""Etagen"": 2 } ] }"));

            Assert.Equal("A", Assert.Single(package.Components).Name);
            Assert.Equal((0, "Licht"), (package.Gewerke.Single().ID, package.Gewerke.Single().Name));
            Assert.Equal("Etagen", Assert.Single(package.Variables).Name);
        }

        [Fact]
        public void Indexers_match_names_and_custom_names_ignoring_case_and_convert_to_the_property_type()
        {
            var component = new StartPackageComponent();
            // Keys match property and custom names ignoring case: "YES" converts to true and "3"
            // to int.
            component["edit-name"] = JsonValue.Parse("\"YES\"");
            component["roomid"] = JsonValue.Parse("\"3\"");
            component["Suffix-Chn7"] = JsonValue.Parse("\"Rollo\"");
            Assert.Equal((true, 3, "Rollo"), ((bool?)component["EDIT-NAME"], component.RoomId, component.SuffixChn7));
            // Suffix-Chn51 and Farbe are not known names, so both setting and reading throw
            // IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => component["Suffix-Chn51"] = "x");
            Assert.Throws<IndexOutOfRangeException>(() => component["Farbe"]);

            var label = new StartPackageLabel { JumpToStartPackageDialogId = 4 };
            // An empty string clears a nullable int to null.
            label["jumpto"] = JsonValue.Parse("\"\"");
            Assert.Null(label.JumpToStartPackageDialogId);

            var dialog = new StartPackageDialog();
            // Enum values match ignoring case; a value that is no member throws ArgumentException.
            dialog["aktion"] = JsonValue.Parse("\"skript\"");
            Assert.Equal(StartPackageDialogActionType.Skript, dialog.Action);
            Assert.Throws<ArgumentException>(() => dialog["Aktion"] = JsonValue.Parse("\"Tanzen\""));
        }
    }
}
