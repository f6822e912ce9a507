/*
 * Supplies a fixed in-code table that links device type codes, article identifiers and names to
 * EAN barcodes, and finds entries by device type or by EAN. GetMapping builds a new list on every
 * call. Both lookups call it and return the first exact match, or null.
 */
using System.Collections.Generic;
using System.Linq;
using BraraNo.Shared.BL.Contracts;
using BraraNo.Shared.DL.SQLite;

namespace BraraNo.Shared.BL
{
    public class EANTeileMapping : IBusinessEntity
    {
        /// <summary>
        /// Marked as an auto-incremented primary key, yet the table below assigns IDs 1 to 19 by
        /// hand.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID
        {
            get; set;
        }

        /// <summary>
        /// Not unique: entries 15 and 19 share 103038.
        /// </summary>
        public string DeviceIdentifier { get; set; }

        public string DeviceName { get; set; }

        public string DeviceType { get; set; }

        /// <summary>
        /// Kept as a string so the digits are compared exactly; not unique across entries.
        /// </summary>
        public string EAN { get; set; }

        /// <summary>
        /// Returns a fresh list each time, so a caller can change it without affecting later
        /// lookups; list order follows ID and decides which duplicate a lookup finds.
        /// </summary>
        [Ignore]
        public static List<EANTeileMapping> GetMapping()
        {
            var ret = new List<EANTeileMapping>();

            // The item variable is reassigned a new instance before each entry, so every list
            // element is a separate object.
            var item = new EANTeileMapping();
            // IDs are set by hand and follow list order.
            item.ID = 1;
            item.DeviceIdentifier = "103584";
            item.DeviceName = "HomeMatic Zentrale CCU2 (weiß)";
            item.DeviceType = "HM-Cen-O-TW-x-x-2";
            item.EAN = "4047976035847";
            ret.Add(item);

            item = new EANTeileMapping();
            item.ID = 2;
            item.DeviceIdentifier = "131774";
            item.DeviceName = "Funk-Wandtaster 2-fach mit Rahmen und Wippe in reinweiß";
            item.DeviceType = "HM-PB-2-WM55-2";
            item.EAN = "4047976317745";
            ret.Add(item);

            item = new EANTeileMapping();
            item.ID = 3;
            item.DeviceIdentifier = "130113";
            item.DeviceName = "Funk-Wandtaster 6-fach mit Rahmen und Wippe in reinweiß";
            item.DeviceType = "HM-PB-6-WM55";
            item.EAN = "4047976301133";
            ret.Add(item);

            // Shares DeviceType HM-PB-6-WM55 with entry 3, so GetByDeviceType for that type
            // returns entry 3, which comes first.
            item = new EANTeileMapping();
            item.ID = 4;
            item.DeviceIdentifier = "85975";
            item.DeviceName = "Funk-Display-Wandtaster";
            item.DeviceType = "HM-PB-6-WM55";
            item.EAN = "4047976859757";
            ret.Add(item);

            item = new EANTeileMapping();
            item.ID = 5;
            item.DeviceIdentifier = "105155";
            item.DeviceName = "Funk-Heizkörperthermostat";
            item.DeviceType = "HM-CC-RT-DN";
            item.EAN = "4047976051557";
            ret.Add(item);

            item = new EANTeileMapping();
            item.ID = 6;
            item.DeviceIdentifier = "132030";
            item.DeviceName = "Funk Wandthermostat, 55mm Rahmen";
            item.DeviceType = "HM-TC-IT-WM-W-EU";
            item.EAN = "4047976320301";
            ret.Add(item);

            item = new EANTeileMapping();
            item.ID = 7;
            item.DeviceIdentifier = "105788";
            item.DeviceName = "Funk-Zwischenstecker-Schaltaktor, 1fach";
            item.DeviceType = "HM-LC-Sw1-Pl";
            item.EAN = "4047976057887";
            ret.Add(item);

            item = new EANTeileMapping();
            item.ID = 8;
            item.DeviceIdentifier = "130248";
            item.DeviceName = "Funk-Schaltaktor 1-fach mit Leistungsmessung, Zwischenstecker";
            item.DeviceType = "HM-ES-PMSw1-Pl";
            item.EAN = "4047976302482";
            ret.Add(item);

            item = new EANTeileMapping();
            item.ID = 9;
            item.DeviceIdentifier = "131775";
            item.DeviceName = "Funk-Tür-/Fensterkontakt (easy config)";
            item.DeviceType = "HM-Sec-SC-2";
            item.EAN = "4047976317752";
            ret.Add(item);

            item = new EANTeileMapping();
            item.ID = 10;
            item.DeviceIdentifier = "130297";
            item.DeviceName = "Funk Tür-/Fensterkontakt optisch";
            item.DeviceType = "HM-Sec-SCo";
            item.EAN = "4047976302970";
            ret.Add(item);

            item = new EANTeileMapping();
            item.ID = 11;
            item.DeviceIdentifier = "76789";
            item.DeviceName = "Funk-Fenster-Drehgriffkontakt";
            item.DeviceType = "HM-Sec-RHS";
            item.EAN = "4047976767892";
            ret.Add(item);

            item = new EANTeileMapping();
            item.ID = 12;
            item.DeviceIdentifier = "76676";
            item.DeviceName = "Funk-Rauchmelder";
            item.DeviceType = "HM-Sec-SD-2";
            item.EAN = "4047976314089";
            ret.Add(item);

            item = new EANTeileMapping();
            item.ID = 13;
            item.DeviceIdentifier = "131776";
            item.DeviceName = "Funk-Bewegungsmelder innen";
            item.DeviceType = "HM-Sec-MDIR-2";
            item.EAN = "4047976317769";
            ret.Add(item);

            item = new EANTeileMapping();
            item.ID = 14;
            item.DeviceIdentifier = "103029";
            item.DeviceName = "Funk-Schaltaktor 1-fach für Markenschalter, Unterputzmontage";
            item.DeviceType = "HM-LC-Sw1PBU-FM";
            item.EAN = "4047976030293";
            ret.Add(item);

            item = new EANTeileMapping();
            item.ID = 15;
            item.DeviceIdentifier = "103038";
            item.DeviceName = "Funk-Rollladenaktor 1-fach für Markenschalter, Unterputzmontage";
            item.DeviceType = "HM-LC-Bl1PBU-FM";
            item.EAN = "4047976030385";
            ret.Add(item);

            item = new EANTeileMapping();
            item.ID = 16;
            item.DeviceIdentifier = "76793";
            item.DeviceName = "Funk-Schaltaktor 1fach, Unterputzmontage";
            item.DeviceType = "HM-LC-Sw1-FM";
            item.EAN = "4047976767939";
            ret.Add(item);

            item = new EANTeileMapping();
            item.ID = 17;
            item.DeviceIdentifier = "76794";
            item.DeviceName = "Funk-Schaltaktor 2fach, Unterputzmontage";
            item.DeviceType = "HM-LC-Sw2-FM";
            item.EAN = "4047976767946";
            ret.Add(item);

            item = new EANTeileMapping();
            item.ID = 18;
            item.DeviceIdentifier = "130466A0B";
            item.DeviceName = "Funkhandsender 4 Tasten für Alarmanwendungen";
            item.DeviceType = "HM-RC-Sec4-3";
            item.EAN = "4047976404667";
            ret.Add(item);
            
            // Same DeviceIdentifier and EAN as entry 15 but a different DeviceType string, so
            // GetByEAN for that code returns entry 15, while GetByDeviceType can still find this
            // entry by its own type string.
            item = new EANTeileMapping();
            item.ID = 19;
            item.DeviceIdentifier = "103038";
            item.DeviceName = "Funk-Rollladenaktor 1-fach für Markenschalter, Unterputzmontage";
            item.DeviceType = "HM-LC-BI1PBU-FM";
            item.EAN = "4047976030385";
            ret.Add(item);
            
            // Nineteen entries in total; nothing here is read from storage.
            return ret;
        }

        [Ignore]
        public static EANTeileMapping GetByDeviceType(string DeviceType)
        {
            // Exact, case-sensitive string comparison; a type that is not in the table, or null,
            // returns null because every entry has a non-null DeviceType.
            var ret = GetMapping().FirstOrDefault(x=>x.DeviceType == DeviceType);
            return ret;
        }

        [Ignore]
        public static EANTeileMapping GetByEAN(string EAN)
        {
            // Rebuilds the whole table on each call; an unknown EAN returns null, and a duplicated
            // EAN returns the entry with the lower ID.
            var ret = GetMapping().FirstOrDefault(x => x.EAN == EAN);
            return ret;
        }
    }
}
