/*
 * Reads program metadata from JSON, and builds script text that it runs on a CCU through
 * ScriptProxy to look up, delete, toggle and create programs, and to look up channels, datapoints,
 * system variables and device names. Each static helper assembles one script string, puts any
 * caller-supplied name through EscapeScriptString, and runs the blocking Invoke on a worker thread
 * via Task.Run. The lookups then read their result from the response under the name of a script
 * variable. The nested builder collects condition and destination fragments in one string, turning
 * device and variable names into IDs with those lookup helpers, and wraps the fragments in a
 * program-creation header and an activation footer when executed. The builder needs its calls in
 * order: AddFirstRule first, then conditions and destinations, then ExecuteResultAsync.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Threading.Tasks;
using MarcelloDB.Attributes;
using BraraNo.Shared.BL.Contracts;
using BraraNo.Shared.DL.SQLite;

namespace BraraNo.Shared.BL
{
    /// <summary>
    /// Persisted entity holding program metadata; it also hosts static script helpers that act
    /// directly on a CCU and need no instance.
    /// </summary>
    public class Program : EasyBaseClass, IMarcelloDbEntity
    {
        public const string Limiter = "EASY==PROGRAM==EASY";

        /// <summary>
        /// [ID] marks this Guid as the entity key for MarcelloDB; Map never fills it, because the
        /// JSON key "ID" is routed to CcuId instead.
        /// </summary>
        [ID]
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string TypeName { get; set; }
        public DateTime? Timestamp { get; set; }
        public bool Active { get; set; }
        public string PrgInfo { get; set; }
        /// <summary>
        /// Receives the JSON "ID" value in Map, so it holds the identifier the CCU reported, not
        /// the local key.
        /// </summary>
        public string CcuId { get; set; }
        public string CcuSerialNumber { get; set; }
        public DateTime DateUpdated { get; set; }

        public Program()
        {
        }

        [Ignore]
        public void Map(KeyValuePair<string, JsonValue> jsonVars)
        {
            // The try block sits inside the loop, so an exception from the enumeration itself is
            // not caught here, while a failure on one member is.
            foreach (KeyValuePair<string, JsonValue> data in jsonVars.Value)
            {
                try
                {
                    // Example: for {"ID": 1234, "Name": "Light"} the first member is written to
                    // this["CcuId"] and the second to this["Name"]; the comparison is exact, so a
                    // key "id" takes the general branch.
                    if (EasyConvert.ToString(data.Key) == "ID")
                    {
                        this["CcuId"] = data.Value;
                    }
                    else
                    {
                        // Every other key is assigned through the base-class indexer under its own
                        // name.
                        this[EasyConvert.ToString(data.Key)] = data.Value;
                    }
                }
                catch
                {
                    // A key the indexer rejects is only logged; the loop goes on with the
                    // remaining keys and nothing is rethrown.
                    Console.WriteLine(string.Format("Failed to map json program info key '{0}'!", data.Key));
                }
            }
        }

        /// <summary>
        /// Maskiert einen Wert für die Verwendung innerhalb eines Skript-Strings
        /// </summary>
        internal static string EscapeScriptString(string value)
        {
            // A null result concatenated into a script becomes an empty string in C#, so the
            // script then compares against "".
            if (value == null)
            {
                return null;
            }
            // Backslashes are doubled before quotes are escaped; in the reverse order, the
            // backslash just inserted before each quote would be doubled too. Example: a"b\c
            // becomes a\"b\\c.
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Gibt die Program ID über den Namen zurück
        /// </summary>
        /// <returns>The program identifier by name.</returns>
        /// <param name="ccu">Ccu.</param>
        /// <param name="programName">Program name.</param>
        public static async Task<int> GetProgramIdByNameAsync(CCU ccu, string programName)
        {
            // Runs the blocking proxy call on a worker thread. The ID is read from the script
            // variable sProgramId, set only for the matching program; the loop variable sPID ends
            // at the last program enumerated.
            int resultValue = await Task.Run(() =>
            {
                try
                {
                    // The script is one string without line breaks, so every statement has to end
                    // with its own semicolon or brace.
                    string programCmd = "";
                    programCmd += "object oPrograms = dom.GetObject( ID_PROGRAMS );";
                    programCmd += "if (oPrograms)";
                    programCmd += "{";
                    programCmd += "string sPID;";
                    programCmd += "string sProgramId;";
                    programCmd += "foreach( sPID, oPrograms.EnumIDs() )";
                    programCmd += "{";
                    programCmd += "object o = dom.GetObject( sPID );";
                    programCmd += "    if( o )";
                    programCmd += "    {";
                    // Only exact name equality matches; if several programs share the name,
                    // sProgramId is reassigned for each, so the last one enumerated wins, and
                    // WriteLine prints every match.
                    programCmd += "      if (o.Name() == \"" + EscapeScriptString(programName) + "\") {";
                    programCmd += "        sProgramId = o.ID();";
                    programCmd += "        WriteLine(o.ID());";
                    programCmd += "      }";
                    programCmd += "    }";
                    programCmd += "  }";
                    programCmd += "}";
                    // Written after all loops, as the last output of the script.
                    programCmd += "WriteLine(\"EASY-ENDE\");";

                    // A new proxy is created for each call, with the ccu and -1 passed as given.
                    var program = new HomeMatic.Remoting.ScriptProxy(ccu, -1);
                    var response = program.Invoke(programCmd, true);
                    // The ID is taken from the response by the script variable name sProgramId.
                    int result = EasyConvert.ToInt32(response["sProgramId"]);
                    return result;
                }
                catch
                {
                    // Any failure, including an sProgramId that is missing or cannot be converted,
                    // surfaces as this generic exception without the inner one.
                    throw new Exception("Fehler in GetProgramIdByNameAsync!");
                }
            });
            return resultValue;
        }

        /// <summary>
        /// Löscht ein Programm über den Namen
        /// </summary>
        /// <returns>The delete by name async.</returns>
        /// <param name="ccu">Ccu.</param>
        /// <param name="programName">Program name.</param>
        public static async Task<bool> ProgramDeleteByNameAsync(CCU ccu, string programName)
        {
            // Same pattern as the lookup: the blocking proxy call runs inside Task.Run, and any
            // failure is replaced by a generic exception.
            bool resultValue = await Task.Run(() =>
            {
                try
                {

                    string programCmd = "";
                    // Stays -1 when no name matches, so the later ProgramID > 0 test skips the
                    // deletion.
                    programCmd += "var ProgramID = -1;";
                    programCmd += "object oPrograms = dom.GetObject( ID_PROGRAMS );";
                    programCmd += "if (oPrograms)";
                    programCmd += "{";
                    programCmd += "string sPID;";
                    programCmd += "foreach( sPID, oPrograms.EnumIDs() )";
                    programCmd += "{";
                    programCmd += "  object o = dom.GetObject( sPID );";
                    programCmd += "    if( o )";
                    programCmd += "    {";
                    // Exact comparison; with duplicate names, the last program enumerated is the
                    // one deleted.
                    programCmd += "      if (o.Name() == \"" + EscapeScriptString(programName) + "\") {";
                    programCmd += "        ProgramID = o.ID();";
                    programCmd += "      }";
                    programCmd += "    }";
                    programCmd += "  }";
                    programCmd += "}";
                    programCmd += "if (ProgramID > 0) {"; // ok found something
                    programCmd += " object oTmp = dom.GetObject(ProgramID);";
                    programCmd += " if( oTmp )";
                    programCmd += " {";
                    // A program flagged Unerasable is left in place, and its ID is not printed.
                    programCmd += "     if( !oTmp.Unerasable() )";
                    programCmd += "     {";
                    programCmd += "         WriteLine(oTmp.ID());";
                    programCmd += "         dom.DeleteObject( oTmp.ID() );";
                    programCmd += "      }";
                    programCmd += " }";
                    programCmd += "}";
                    programCmd += "WriteLine(\"EASY-ENDE\");";

                    var program = new HomeMatic.Remoting.ScriptProxy(ccu, -1);
                    // The response is not inspected.
                    program.Invoke(programCmd, true);
                    // true only means the script was sent without an exception; it is also
                    // returned when no program matched or the match was unerasable.
                    return true;
                }
                catch
                {
                    // The original exception is dropped; callers see only this message.
                    throw new Exception("Fehler in ProgramDeleteByNameAsync!");
                }
            });
            return resultValue;
        }

        /// <summary>
        /// Sets a program's Active flag by numeric ID; the script writes nothing back and the
        /// response is not read.
        /// </summary>
        public static async Task<bool> SetProgramActiveStateAsync(CCU ccu, int programId, bool state)
        {
            bool resultValue = await Task.Run(() =>
            {
                try
                {
                    string programCmd = "";
                    // The integer goes into the script directly, so no escaping is needed.
                    programCmd += "object oTmp = dom.GetObject(" + programId.ToString() + ");";
                    // An ID that names no object makes the script do nothing, and the method still
                    // returns true.
                    programCmd += "if( oTmp )";
                    programCmd += "{";
                    // The two branches differ only in the literal true or false passed to Active.
                    if (state)
                    {
                        programCmd += "    oTmp.Active( true );";
                    }
                    else
                    {
                        programCmd += "    oTmp.Active( false );";
                    }
                    programCmd += "}";

                    var program = new HomeMatic.Remoting.ScriptProxy(ccu, -1);
                    program.Invoke(programCmd, true);
                    return true;
                }
                catch
                {
                    // As in the other helpers, the inner exception is not kept.
                    throw new Exception("Fehler in SetProgramActiveStateAsync!");
                }
            });
            return resultValue;
        }

        /// <summary>
        /// Same as SetProgramActiveStateAsync, but writes the Visible flag.
        /// </summary>
        public static async Task<bool> SetProgramVisibilityStateAsync(CCU ccu, int programId, bool state)
        {
            bool resultValue = await Task.Run(() =>
            {
                try
                {
                    string programCmd = "";
                    programCmd += "object oTmp = dom.GetObject(" + programId.ToString() + ");";
                    programCmd += "if( oTmp )";
                    programCmd += "{";
                    if (state)
                    {
                        programCmd += "    oTmp.Visible( true );";
                    }
                    else
                    {
                        programCmd += "    oTmp.Visible( false );";
                    }
                    programCmd += "}";

                    var program = new HomeMatic.Remoting.ScriptProxy(ccu, -1);
                    program.Invoke(programCmd, true);
                    return true;
                }
                catch
                {
                    throw new Exception("Fehler in SetProgramVisibilityStateAsync!");
                }
            });
            return resultValue;
        }

        /// <summary>
        /// Same as the two setters but for the Internal flag; there is no try block, so an
        /// exception from the proxy reaches the awaiting caller as it is, not as a generic one.
        /// </summary>
        public static async Task<bool> SetProgramInternalAsync(CCU ccu, int programId, bool state)
        {
            bool resultValue = await Task.Run(() =>
            {
                string programCmd = "";
                programCmd += "object oTmp = dom.GetObject(" + EasyConvert.ToString(programId) + ");";
                programCmd += "if( oTmp )";
                programCmd += "{";
                if (state)
                {
                    programCmd += "    oTmp.Internal( true );";
                }
                else
                {
                    programCmd += "    oTmp.Internal( false );";
                }
                programCmd += "}";
                var program = new HomeMatic.Remoting.ScriptProxy(ccu, -1);
                program.Invoke(programCmd, true);
                return true;
            });
            return resultValue;
        }

        /// <summary>
        /// Gibt die Kanal Id über den Namen zurück
        /// </summary>
        /// <returns>The channel identifier by name async.</returns>
        /// <param name="ccu">Ccu.</param>
        /// <param name="channelName">Channel name.</param>
        public static async Task<int> GetChannelIdByNameAsync(CCU ccu, string channelName)
        {
            int resultValue = await Task.Run(() =>
            {
                try
                {
                    // Returns the ID of the channel whose name equals channelName, searching every
                    // device.
                    string programCmd = "";
                    programCmd += "string s_device;";
                    programCmd += "object o_device;";
                    programCmd += "integer i_devices = 0;";
                    programCmd += "integer j = 0;";
                    programCmd += "string s_channel;";
                    programCmd += "object o_channel;";
                    programCmd += "integer i_channels = 0;";
                    programCmd += "string s_temp;";
                    programCmd += "string channelId;";
                    // Walks every used device ID in the device list.
                    programCmd += "foreach(s_device, dom.GetObject(ID_DEVICES).EnumUsedIDs()) {";
                    programCmd += "    var o_device = dom.GetObject(s_device);";
                    // Devices with either of these two addresses are skipped, so their channels
                    // can never match.
                    programCmd += "    if ((o_device.Address() != \"BidCoS-Wir\") && (o_device.Address() != \"BidCoS-RF\")) {";
                    programCmd += "        i_devices = i_devices + 1;";
                    programCmd += "        s_temp = i_devices.ToString();";
                    programCmd += "            j = j + 1;";
                    // Each channel of every remaining device is visited.
                    programCmd += "            foreach(s_channel, o_device.Channels().EnumUsedIDs()) {";
                    programCmd += "                i_channels = i_channels + 1;";
                    programCmd += "                o_channel = dom.GetObject(s_channel);";
                    programCmd += "                var iface = dom.GetObject(o_channel.Interface());";
                    programCmd += "                var ifacen = iface.Name() # \".\" # o_channel.Address() # \".STATE\";";
                    programCmd += "                var conditionDP = dom.GetObject(ifacen);";
                    // The match is by exact channel name; if two channels share the name,
                    // channelId ends up with the one enumerated later.
                    programCmd += "                if (o_channel.Name() == \"" + EscapeScriptString(channelName) + "\") {";
                    programCmd += "                    channelId = o_channel.ID();";
                    programCmd += "                    WriteLine(channelId);";
                    programCmd += "                }";
                    programCmd += "            }";
                    programCmd += "    }";
                    programCmd += "}";
                    programCmd += "WriteLine(\"EASY-ENDE\");";

                    var program = new HomeMatic.Remoting.ScriptProxy(ccu, -1);
                    var response = program.Invoke(programCmd, true);
                    // The result is read from the script variable channelId.
                    int result = EasyConvert.ToInt32(response["channelId"]);
                    return result;
                }
                catch
                {
                    // Any failure in building, sending or converting ends up as this generic
                    // exception.
                    throw new Exception("Fehler in GetChannelIdByName!");
                }
            });
            return resultValue;
        }


        /// <summary>
        /// Gibt die DP Id eines Kanals mit bestimmtem DP-Typ zurück
        /// </summary>
        /// <returns>The channel dp from type.</returns>
        /// <param name="ccu">Ccu.</param>
        /// <param name="channelID">Channel identifier.</param>
        /// <param name="DPType">DP type.</param>
        public static async Task<int> GetChannelDPFromTypeAsync(CCU ccu, int channelID, string DPType)
        {
            int resultValue = await Task.Run(() =>
            {
                try
                {
                    // Returns the ID of the datapoint of type DPType on the channel with ID
                    // channelID.
                    string programCmd = "";
                    programCmd += "string s_device;";
                    programCmd += "object o_device;";
                    programCmd += "integer i_devices = 0;";
                    programCmd += "integer j = 0;";
                    programCmd += "string s_channel;";
                    programCmd += "object o_channel;";
                    programCmd += "integer i_channels = 0;";
                    programCmd += "string s_temp;";
                    programCmd += "string conditionDatapoint;";
                    programCmd += "foreach(s_device, dom.GetObject(ID_DEVICES).EnumUsedIDs()) {";
                    programCmd += "    var o_device = dom.GetObject(s_device);";
                    programCmd += "    if ((o_device.Address() != \"BidCoS-Wir\") && (o_device.Address() != \"BidCoS-RF\")) {";
                    programCmd += "        i_devices = i_devices + 1;";
                    programCmd += "        s_temp = i_devices.ToString();";
                    programCmd += "            j = j + 1;";
                    programCmd += "            foreach(s_channel, o_device.Channels().EnumUsedIDs()) {";
                    programCmd += "                i_channels = i_channels + 1;";
                    programCmd += "                o_channel = dom.GetObject(s_channel);";
                    programCmd += "                var iface = dom.GetObject(o_channel.Interface());";
                    // The datapoint name is the interface name, a dot, the channel address, a dot
                    // and DPType; for example "IF", "A:1" and "STATE" give "IF.A:1.STATE".
                    programCmd += "                var ifacen = iface.Name() # \".\" # o_channel.Address() # \"." + EscapeScriptString(DPType) + "\";";
                    programCmd += "                var conditionDP = dom.GetObject(ifacen);";
                    // The channel is matched by its numeric ID, so DPType only chooses which
                    // datapoint of that channel is returned.
                    programCmd += "                if (o_channel.ID() == " + EasyConvert.ToString(channelID) + ") {";
                    programCmd += "                    conditionDatapoint = conditionDP.ID();";
                    programCmd += "                    WriteLine(conditionDatapoint);";
                    programCmd += "                }";
                    programCmd += "            }";
                    programCmd += "    }";
                    programCmd += "}";
                    programCmd += "WriteLine(\"EASY-ENDE\");";

                    var program = new HomeMatic.Remoting.ScriptProxy(ccu, -1);
                    var response = program.Invoke(programCmd, true);
                    // The result is read from the script variable conditionDatapoint.
                    int result = EasyConvert.ToInt32(response["conditionDatapoint"]);
                    return result;
                }
                catch
                {
                    throw new Exception("Fehler in Channel_GetDPFromType!");
                }
            });
            return resultValue;
        }


        /// <summary>
        /// Gibt eine ID einer Systemvariable über den Namen zurück
        /// </summary>
        /// <returns>The system variable identifier by name.</returns>
        /// <param name="ccu">Ccu.</param>
        /// <param name="sysvarName">Systemvariable name.</param>
        public static async Task<int> GetSysvarIdByNameAsync(CCU ccu, string sysvarName)
        {
            int resultValue = await Task.Run(() =>
            {
                string programCmd = "";
                // Looks the system variable up directly by its escaped name, with no loop; there
                // is no try block, so errors reach the caller unwrapped.
                programCmd += "var x = dom.GetObject(\"" + EscapeScriptString(sysvarName) + "\").ID();";
                programCmd += "WriteLine(x);";
                programCmd += "WriteLine(\"EASY-ENDE\");";

                var program = new HomeMatic.Remoting.ScriptProxy(ccu, -1);
                var response = program.Invoke(programCmd, true);
                // The result is read from the script variable x.
                int result = EasyConvert.ToInt32(response["x"]);
                return result;
            });
            return resultValue;
        }

        public static async Task<string> GetNameByDeviceAddressAsync(CCU ccu, string address)
        {
            string resultValue = await Task.Run(() =>
            {
                // Returns the name of the device whose address equals the escaped address.
                string programCmd = "";
                programCmd += "string s_device;";
                programCmd += "object o_device;";
                programCmd += "string deviceName;";
                programCmd += "foreach(s_device, dom.GetObject(ID_DEVICES).EnumUsedIDs()) {";
                programCmd += "    var o_device = dom.GetObject(s_device);";
                // Exact address comparison; with several matches, deviceName holds the last one
                // enumerated.
                programCmd += "    if (o_device.Address() == \"" + EscapeScriptString(address) + "\") {";
                programCmd += "       deviceName = o_device.Name();";
                programCmd += "       WriteLine(o_device.Name());";
                programCmd += "    }";
                programCmd += "}";
                programCmd += "WriteLine(\"EASY-ENDE\");";
                var program = new HomeMatic.Remoting.ScriptProxy(ccu, -1);
                var response = program.Invoke(programCmd, true);
                // The name is read from the script variable deviceName and converted with
                // EasyConvert.ToString.
                var result = EasyConvert.ToString(response["deviceName"]);
                return result;
            });
            return resultValue;
        }

        #region klasse ProgrammSkriptBuilder 
        /// <summary>
        /// Builds a script that creates one program with rule, conditions and destinations on the
        /// CCU given to the constructor, then sends it.
        /// </summary>
        [Ignore]
        internal class ProgrammSkriptBuilder
        {
            /// <summary>
            /// Fragments are appended in the order the calls complete and are never cleared, so
            /// each ExecuteResultAsync sends everything added so far.
            /// </summary>
            private string programSkript = "";

            /// <summary>
            /// The fragments sit between header and footer, inside the if (oTmp) block that
            /// getStart opens and getFooter closes, so they run only when the program object was
            /// created.
            /// </summary>
            public string FullProgramSkript { get { return getStart() + programSkript + getFooter(); } }

            public string ProgramName { get; private set; }
            public CCU Ccu { get; private set; }

            /// <summary>
            /// Main adds a new condition through AddConditionOption; Sub adds a single condition to
            /// the script variable condition through AddSingleConditionOption.
            /// </summary>
            internal enum Level
            {
                /// <summary>
                /// Haupt Conditions(level)
                /// </summary>
                Main,

                /// <summary>
                /// Subpunkt einer Condition(level)
                /// </summary>
                Sub
            }

            /// <summary>
            /// Written as its integer value into ConditionType2 by AddConditionOption and
            /// AddConditionSysvarOption.
            /// </summary>
            internal enum CheckType
            {
                OnlyCheck = 15,
                OnChange = 4,
                OnRefresh = 13
            }

            /// <summary>
            /// Its integer value is written by AddConditionOption; None writes 0.
            /// </summary>
            internal enum ConditionType
            {
                None = 0,
                FromTo = 6,
                BiggerThan = 8,
                SmallerThan = 10,
                BiggerOrSame = 9,
                SmallerOrSame = 11
            }

            /// <summary>
            /// AddConditionOption and AddSingleConditionOption write And and Or as 1 and 2, while
            /// AddConditionSysvarOption writes the named constants from getOperatorTypeAsCcuString.
            /// </summary>
            internal enum OperatorType
            {
                None = 0,
                And = 1,
                Or = 2
            }

            /// <summary>
            /// Private, so a builder can only be made with a CCU and a program name.
            /// </summary>
            private ProgrammSkriptBuilder()
            {
            }

            public ProgrammSkriptBuilder(CCU ccu, string name)
            {
                ProgramName = name;
                Ccu = ccu;
            }

            /// <summary>
            /// Fetches the program list, creates a new program object, names it with the escaped
            /// ProgramName and adds its ID to the list, leaving the if block open for the
            /// fragments.
            /// </summary>
            private string getStart()
            {
                string programCmd = "object oPTmp = dom.GetObject( ID_PROGRAMS );";
                programCmd += "object oTmp = dom.CreateObject( OT_PROGRAM );";
                programCmd += "if( oTmp )";
                programCmd += "{";
                programCmd += "  oTmp.Name( \"" + EscapeScriptString(ProgramName) + "\" );";
                programCmd += "  boolean bF1 = oPTmp.Add( oTmp.ID() );";
                return programCmd;
            }

            /// <summary>
            /// Activates the new program, calls dom.RTUpdate(0) and closes the block; the marker is
            /// written after the brace, so it prints even when no program object was created.
            /// </summary>
            private string getFooter()
            {
                string programCmd = "oTmp.Active(true);";
                programCmd += "dom.RTUpdate(0);";
                programCmd += "}";
                programCmd += "WriteLine(\"EASY-ENDE\");";
                return programCmd;
            }

            /// <summary>
            /// Declares the script variable rule, which every condition and destination fragment
            /// uses, so this must be the first call and must come only once.
            /// </summary>
            public void AddFirstRule()
            {
                programSkript += "object rule = oTmp.Rule();";
                programSkript += "rule.RuleOperatorType(2);";
            }

            /// <summary>
            /// Adds a condition that compares a channel's STATE datapoint with 1 or 0.
            /// </summary>
            public async Task<bool> AddConditionSwitchAsync(Level level, string deviceName, OperatorType operatorType, bool state, CheckType checkType)
            {
                // The fragment is appended on a worker thread after the lookups, so each builder
                // call should be awaited before the next one to keep the script in order.
                bool result = await Task.Run(async () =>
                {
                    // The name is turned into a channel ID and then into that channel's STATE
                    // datapoint; if a lookup throws, the exception reaches the caller and nothing
                    // is appended.
                    int sensorChannelID = await GetChannelIdByNameAsync(Ccu, deviceName);

                    int conditionDatapointId = await GetChannelDPFromTypeAsync(Ccu, sensorChannelID, "STATE");
                    // On the Main level, the condition type is always BiggerOrSame, written as 9.
                    if (level == Level.Main)
                    {
                        //add the condition to the rule - es kann ein oder mehrere Conditions pro Regel geben
                        AddConditionOption(sensorChannelID, conditionDatapointId, operatorType, ConditionType.BiggerOrSame, state ? "1" : "0", checkType);
                    }
                    else if (level == Level.Sub)
                    {
                        // The Sub level takes no condition type; the state is still written as "1"
                        // or "0".
                        AddSingleConditionOption(sensorChannelID, conditionDatapointId, operatorType, state ? "1" : "0", checkType);
                    }

                    // Returned whenever both lookups succeed; any other level value appends
                    // nothing but still returns true.
                    return true;
                });
                return result;
            }


            /// <summary>
            /// Like AddConditionSwitchAsync, but the caller supplies the datapoint type and the
            /// comparison value as script text; defaults are Main, OnChange, And and None.
            /// </summary>
            public async Task<bool> AddConditionAsync(string deviceName, string dpName, string state, Level level = Level.Main, CheckType checkType = CheckType.OnChange, OperatorType operatorType = OperatorType.And, ConditionType conditionType = ConditionType.None)
            {
                bool result = await Task.Run(async () =>
                {
                    int sensorChannelID = await GetChannelIdByNameAsync(Ccu, deviceName);
                    int conditionDatapointId = await GetChannelDPFromTypeAsync(Ccu, sensorChannelID, dpName);

                    if (level == Level.Main)
                    {
                        AddConditionOption(sensorChannelID, conditionDatapointId, operatorType, conditionType, state, checkType);
                    }
                    else if (level == Level.Sub)
                    {
                        AddSingleConditionOption(sensorChannelID, conditionDatapointId, operatorType, state, checkType);
                    }
                    return true;
                });
                return result;
            }

            /// <summary>
            /// Adds an action that sets a datapoint of the named channel to state when the rule
            /// applies.
            /// </summary>
            public async Task<bool> AddDestinationActorAsync(string deviceName, string DPName, string state)
            {
                bool result = await Task.Run(async () =>
                {
                    int actorChannelId = await GetChannelIdByNameAsync(Ccu, deviceName);
                    int destinationDatapointId = await GetChannelDPFromTypeAsync(Ccu, actorChannelId, DPName);
                    // The delay is fixed at "00:00:00", so this path never adds a delay.
                    AddDestinationActorConditionOption(actorChannelId, destinationDatapointId, state, "00:00:00");
                    return true;
                });
                return result;
            }

            /// <summary>
            /// Adds the destination actor condition option.
            /// </summary>
            /// <param name="sensorChannelID">Sensor channel identifier.</param>
            /// <param name="sensorDPID">Sensor DP identifier.</param>
            /// <param name="rightVal1">Right val1.</param>
            /// <param name="delay">Delay.</param>
            public void AddDestinationActorConditionOption(int sensorChannelID, int sensorDPID, string rightVal1, string delay = "00:00:00")
            {
                // Each call declares destination and action again from rule.
                programSkript += "object destination = rule.RuleDestination();";
                programSkript += "var action = destination.DestAddSingle();";
                programSkript += "action.DestinationParam(ivtObjectId);";
                programSkript += "action.DestinationChannel(" + sensorChannelID.ToString() + ");"; //Kanal des Aktors
                programSkript += "action.DestinationDP(" + sensorDPID.ToString() + ");"; //DatenPunkt zum setzen
                // rightVal1 is placed between double quotes as given.
                programSkript += "action.DestinationValue(\"" + rightVal1 + "\");";
                // Only exactly "00:00:00" means no delay; any other text, such as "00:00:30", is
                // written into DestinationValueParam.
                if (delay == "00:00:00")
                {
                    programSkript += "action.DestinationValueParamType(ivtEmpty);";
                }
                else
                {
                    programSkript += "action.DestinationValueParamType(ivtDelay);";
                    programSkript += "action.DestinationValueParam(\"" + delay + "\");";
                }
            }

            /// <summary>
            /// Adds an action that sets a system variable, looked up by name, to 1 or 0.
            /// </summary>
            public async Task<bool> AddDestinationSysvarAsync(string sysvarName, bool state = true, string delay = "00:00:00")
            {
                bool result = await Task.Run(async () =>
                {
                    // If the lookup throws, the exception reaches the caller and nothing is
                    // appended.
                    int sysVarId = await GetSysvarIdByNameAsync(Ccu, sysvarName);

                    //add the place to change the values if condition are true
                    programSkript += "object destination = rule.RuleDestination();";
                    programSkript += "var action = destination.DestAddSingle();";
                    programSkript += "action.DestinationParam(ivtSystemId);";
                    programSkript += "action.DestinationDP(" + sysVarId.ToString() + ");"; //als Beispiel 542 wäre z.B. die Var-Id.
                    // Written unquoted as 1 or 0, unlike the quoted value in the actor action.
                    programSkript += "action.DestinationValue(" + (state ? "1" : "0") + ");"; // Was soll die Variable bei Zutreffen sein.
                    // The same exact "00:00:00" test as in the actor action decides between no
                    // delay and a delay parameter.
                    if (delay == "00:00:00")
                    {
                        programSkript += "action.DestinationValueParamType(ivtEmpty);";
                    }
                    else
                    {
                        programSkript += "action.DestinationValueParamType(ivtDelay);";
                        programSkript += "action.DestinationValueParam(\"" + delay + "\");"; //optionale Verzögerung in Sekunden.
                    }
                    return true;
                });
                return result;
            }

            /// <summary>
            /// Adds the condition option. - Condition mit Einschliessung von bestimmten Zahlenwerten
            /// </summary>
            /// <param name="sensorChannelID">Sensor channel identifier.</param>
            /// <param name="sensorDPID">Sensor DP identifier.</param>
            /// <param name="operatorType">Operator type.</param>
            /// <param name="rightVal1">Right val1.</param>
            /// <param name="triggerType">Trigger type.</param>
            public void AddConditionOption(int sensorChannelID, int sensorDPID, OperatorType operatorType, ConditionType conditionType, string rightVal1, CheckType triggerType)
            {
                //add the condition to the rule - es kann ein oder mehrere Conditions pro Regel geben
                programSkript += "object condition = rule.RuleAddCondition();";
                // The enum is cast to int, so And writes 1 and Or writes 2.
                programSkript += "condition.CndOperatorType(" + ((int)operatorType).ToString() + ");";
                //add a single condition (including a value) - es kann ein oder mehrere einzelne Conditions pro Basis-Condition geben
                programSkript += "object singleCondition = condition.CndAddSingle();";
                // The integer of conditionType goes into both this line and the next;
                // BiggerOrSame, for example, writes 9 in both.
                programSkript += "singleCondition.OperatorType(" + ((int)conditionType).ToString() + ");"; //Zeitraum in dem die Conditions zutreffen müssen
                programSkript += "singleCondition.ConditionType(" + ((int)conditionType).ToString() + ");"; //Zeitraum in dem die Conditions zutreffen müssen
                // The CheckType integer; OnChange, for example, writes 4.
                programSkript += "singleCondition.ConditionType2(" + ((int)triggerType).ToString() + ");"; //Im Falle eines Tasters bedeutet OnRefresh z.B., dass die Conditions auch greifen, wenn der Taster gedrückt werden konnte.
                programSkript += "singleCondition.LeftValType(ivtObjectId);"; //linker Wert eines Vergleichs ist eine Objekt-ID(z.B. DP) - ein Wert kann auch ein String sein
                programSkript += "singleCondition.LeftVal(" + EasyConvert.ToString(sensorDPID) + ");"; // die ID des DP muss hier angegeben werden - Example 648
                programSkript += "singleCondition.ConditionChannel(" + EasyConvert.ToString(sensorChannelID) + ");";
                programSkript += "singleCondition.RightVal1ValType(ivtBinary);"; //einer der 4 Datentypen(selektierbar über getValueTypeInt)
                // Inserted unquoted, so rightVal1 must already be valid script text, such as 1 or
                // 0.
                programSkript += "singleCondition.RightVal1(" + rightVal1 + ");"; //der Vergleichswert - Example war -4, . 
                programSkript += "singleCondition.RightVal2ValType(ivtBinary);"; //einer der 4 Datentypen(selektierbar über getValueTypeInt) - nur für den letzen Wert in einer Rule
                programSkript += "singleCondition.RightVal2();";
            }

            /// <summary>
            /// Adds the single condition option. - Single Condition ohne Einschliessung eines bestimmten Zahlenbereichs
            /// </summary>
            /// <param name="sensorChannelID">Sensor channel identifier.</param>
            /// <param name="sensorDPID">Sensor DP identifier.</param>
            /// <param name="operatorType">Operator type.</param>
            /// <param name="rightVal1">Right val1.</param>
            /// <param name="triggerType">Trigger type.</param>
            public void AddSingleConditionOption(int sensorChannelID, int sensorDPID, OperatorType operatorType, string rightVal1, CheckType triggerType)
            {
                // Uses the script variable condition, so a Main condition must have been added
                // earlier in the same script.
                programSkript += "object oSCTmp = condition.CndAddSingle();";
                programSkript += "if( oSCTmp )";
                programSkript += "{";
                programSkript += "  if( oTmp.CndSingleCount() > 1 )";
                programSkript += "  {";
                programSkript += "    oSCTmp.OperatorType( condition.CndSingleCondition(0).OperatorType() );";
                programSkript += "  }";
                programSkript += "  else";
                programSkript += "  {";
                programSkript += "    oSCTmp.OperatorType(OPERATOR_AND);";
                programSkript += "  }";
                programSkript += "}";
                // Written after the block, so the value from operatorType follows whatever the
                // block set; Or, for example, writes 2.
                programSkript += "oSCTmp.OperatorType(" + EasyConvert.ToString((int)operatorType) + ");";
                programSkript += "oSCTmp.ConditionType(1);"; //Immer bei Wechsel oder Änderung
                programSkript += "oSCTmp.ConditionType2(1);";
                programSkript += "oSCTmp.LeftValType(ivtObjectId);"; //linker Wert eines Vergleichs ist eine Objekt-ID(z.B. DP) - ein Wert kann auch ein String sein
                programSkript += "oSCTmp.LeftVal(" + EasyConvert.ToString(sensorDPID) + ");"; //DP-ID
                programSkript += "oSCTmp.ConditionChannel(" + EasyConvert.ToString(sensorChannelID) + ");";
                programSkript += "oSCTmp.RightVal1ValType(ivtBinary);"; //einer der 4 Datentypen(selektierbar über getValueTypeInt)
                // Unquoted, as in AddConditionOption.
                programSkript += "oSCTmp.RightVal1(" + rightVal1 + ");"; //der Vergleichswert
                programSkript += "oSCTmp.RightVal2ValType(ivtBinary);"; //einer der 4 Datentypen(selektierbar über getValueTypeInt) - nur für den letzen Wert in einer Rule
                programSkript += "oSCTmp.RightVal2(false);";
            }

            /// <summary>
            /// Adds the condition variable option.
            /// </summary>
            /// <param name="sysvarId">Sysvar identifier.</param>
            /// <param name="mainConditionType">Main condition type.</param>
            /// <param name="rightVal1">Right val1.</param>
            /// <param name="triggerType">Trigger type.</param>
            public void AddConditionSysvarOption(int sysvarId, OperatorType mainConditionType, string rightVal1, CheckType triggerType)
            {
                // Starts a new condition on rule, in the same way as AddConditionOption.
                programSkript += "object condition = rule.RuleAddCondition();";
                // getOperatorTypeAsCcuString writes OPERATOR_AND or OPERATOR_OR, and "none" for
                // OperatorType.None.
                programSkript += "condition.CndOperatorType(" + getOperatorTypeAsCcuString(mainConditionType) + ");"; //zusätzliche Optionen wären noch: OPERATOR_AND, OPERATOR_ORG, OPERATOR_XOR und OPERATOR_NAND
                programSkript += "object singleCondition = condition.CndAddSingle();";
                programSkript += "singleCondition.OperatorType(1);"; //Zeitraum in dem die Conditions zutreffen müssen - nur wenn Option "zeitlich eingeschränkt"
                programSkript += "singleCondition.ConditionType(1);";
                programSkript += "singleCondition.ConditionType2(" + EasyConvert.ToString((int)triggerType) + ");"; //Im Falle eines Tasters bedeutet OnRefresh z.B., dass die Conditions auch greifen, wenn der Taster gedrückt werden konnte.
                programSkript += "singleCondition.LeftValType(ivtSystemId);"; //linker Wert eines Vergleichs ist eine Objekt-ID(z.B. DP) - ein Wert kann auch ein String sein
                // The left value is the system variable's ID, typed as ivtSystemId on the line
                // above.
                programSkript += "singleCondition.LeftVal(" + EasyConvert.ToString(sysvarId) + ");";
                programSkript += "singleCondition.RightVal1ValType(ivtBinary);"; //einer der 4 Datentypen(selektierbar über getValueTypeInt)
                // Unlike the channel conditions, the comparison value is put between double
                // quotes.
                programSkript += "singleCondition.RightVal1(\"" + rightVal1 + "\");"; //der Vergleichswert - Example war -4, . 
                programSkript += "singleCondition.RightVal2ValType(ivtBinary);"; //einer der 4 Datentypen(selektierbar über getValueTypeInt) - nur für den letzen Wert in einer Rule
                programSkript += "singleCondition.RightVal2();";
            }

            /// <summary>
            /// Adds an action whose value is a script text.
            /// </summary>
            public void AddDestinationScript(string scriptContent, string delay = "00:00:00")
            {
                // scriptContent is placed between double quotes as it is, and stored in the script
                // variable theScript.
                programSkript += "string theScript = \"" + scriptContent + "\";";
                //add the place to change the values if condition are true
                programSkript += "object destination = rule.RuleDestination();";
                programSkript += "var action = destination.DestAddSingle();";
                programSkript += "action.DestinationParam(ivtString);"; //ivtSystemId für eine Systemvariable, oder ivtObjectId für einen Kanalwert oder ivtString für ein Skript - Der DP-Wert wird in diesem Fall in eine freie Variabele String gespeicher, kann gerade nicht getestet werden. 
                programSkript += "action.DestinationValueType(ivtString);";
                // The action's value is the variable theScript, not a literal.
                programSkript += "action.DestinationValue(theScript);"; // Was soll die Variable bei Zutreffen sein.
                // The same exact "00:00:00" test decides between no delay and a delay parameter.
                if (delay == "00:00:00")
                {
                    programSkript += "action.DestinationValueParamType(ivtEmpty);";
                }
                else
                {
                    programSkript += "action.DestinationValueParamType(ivtDelay);";
                    programSkript += "action.DestinationValueParam(\"" + delay + "\");"; //optionale Verzögerung in Sekunden.
                }
            }

            /// <summary>
            /// Sends the whole script and reports whether it ran to its end.
            /// </summary>
            public async Task<bool> ExecuteResultAsync()
            {
                bool result = await Task.Run(() =>
                {
                    // The full script always includes the header, so every call creates another
                    // program on the CCU.
                    string programCmd = FullProgramSkript;
                    var program = new HomeMatic.Remoting.ScriptProxy(Ccu, -1);
                    var response = program.Invoke(programCmd, true);

                    // The footer writes the marker after the creation block, so true shows that
                    // the script ran to its end, not that a program was created; exceptions from
                    // Invoke reach the caller.
                    if (response.ResponseText.Contains("EASY-ENDE"))
                    {
                        return true;
                    }
                    return false;
                });
                return result;
            }

            /// <summary>
            /// Turns And and Or into their named script constants for AddConditionSysvarOption.
            /// </summary>
            private string getOperatorTypeAsCcuString(OperatorType operatorType)
            {
                if (operatorType == OperatorType.And)
                {
                    return "OPERATOR_AND";
                }
                if (operatorType == OperatorType.Or)
                {
                    return "OPERATOR_OR";
                }
                // Returned for None and for any other value.
                return "none";
            }
        }
        #endregion

        #region Script Samples
        /// <summary>
        /// Holds fixed script texts for script destinations and a method that builds one program
        /// with them.
        /// </summary>
        internal class ScriptSamples
        {
            /// <summary>
            /// Builds a timestamp, subject and text, joins their words with '+', then runs a shell
            /// script through system.Exec with key, title and text as three space-separated
            /// arguments. Example: the subject "! Rauch erkannt !" becomes "+!+Rauch+erkannt+!", so
            /// it contains no spaces.
            /// </summary>
            public static string PushMessage
            {
                get
                {
                    return
                        @"
string APIKey = 'YOUR_API_KEY';
string Zeit = system.Date('%d.%m.%Y %T Uhr');

string Betreff = '! Rauch erkannt !';
string Text = 'Rauch um Uhrzeit: ' # Zeit # ' erkannt!!';

string stdout;
string stderr;
string teilstr;
string sendText = '';
string sendTitel = '';
foreach(teilstr, Betreff.Split(' ')){sendTitel = sendTitel # '+' # teilstr;}
foreach(teilstr, Text.Split(' ')){sendText = sendText # '+' # teilstr;}

system.Exec ('/bin/sh /etc/config/addons/mh/prowl.sh ' # APIKey # ' ' # sendTitel # ' ' # sendText, &stdout, &stderr);
";
                }
            }

            /// <summary>
            /// Same steps as PushMessage; only the subject differs.
            /// </summary>
            public static string PushMessageMotion
            {
                get
                {
                    return
                    @"
string APIKey = 'YOUR_API_KEY';
string Zeit = system.Date('%d.%m.%Y %T Uhr');

string Betreff = 'Alarm - Bewegung innen erkannt!';
string Text = 'Rauch um Uhrzeit: ' # Zeit # ' erkannt!!';

string stdout;
string stderr;
string teilstr;
string sendText = '';
string sendTitel = '';
foreach(teilstr, Betreff.Split(' ')){sendTitel = sendTitel # '+' # teilstr;}
foreach(teilstr, Text.Split(' ')){sendText = sendText # '+' # teilstr;}

system.Exec ('/bin/sh /etc/config/addons/mh/prowl.sh ' # APIKey # ' ' # sendTitel # ' ' # sendText, &stdout, &stderr);
";
                }
            }

            /// <summary>
            /// Creates a program on a fixed CCU that runs PushMessage when the named channel's
            /// STATE condition is met, and returns ExecuteResultAsync's result.
            /// </summary>
            public async static Task<bool> CreateTestProgramAsync()
            {
                bool result = await Task.Run(async () =>
                {
                    CCU ccu = new CCU() { IP = "172.16.16.238" };
                    // The builder gets its own CCU instance and a fixed program name.
                    ProgrammSkriptBuilder scriptBuilder = new ProgrammSkriptBuilder(ccu, "TEST_SCRIPT_GENERATED_PROGRAM");

                    // Called first so that rule exists for the calls that follow.
                    scriptBuilder.AddFirstRule();
                    // A Main condition with ConditionType.None, so 0 is written for both the
                    // operator and the condition type of the single condition.
                    await scriptBuilder.AddConditionAsync("Schliesserkontakt 1.Datenpunkte", "STATE", "1", ProgrammSkriptBuilder.Level.Main, ProgrammSkriptBuilder.CheckType.OnChange, ProgrammSkriptBuilder.OperatorType.And, ProgrammSkriptBuilder.ConditionType.None); //setzt auf true wenn ein beliebiger Datenpunkt ein true erhält
                    // PushMessage becomes the script destination, with no delay.
                    scriptBuilder.AddDestinationScript(PushMessage, "00:00:00");
                    // Sends the script; true means the end marker came back in the response.
                    bool res = await scriptBuilder.ExecuteResultAsync();
                    return res;
                });
                return result;
            }
        }
        #endregion
    }
}
