/*
 * Keeps system variables in a static in-memory list that is filled from the shared
 * MarcelloDatabase instance on first use, and syncs their values from the CCU. Get, GetAll,
 * GetAllByType, Save and Delete all work on that list. Save updates the list at once and queues
 * the database write, while Delete writes directly. SyncWithCcu builds one script for the shown
 * variables, runs it once, cuts each value out of the reply and stores it through Save.
 */
using BraraNo.Shared.BL;
using BraraNo.Shared.DL;
using BraraNo.Shared.Helpers;
using HomeMatic.Remoting;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace BraraNo.Shared.DAL
{
    public class SystemvariableRepository
    {
        protected static string dbLocation;
        /// <summary>
        /// Background queue for database writes, so Save returns before the item is stored; a Get
        /// right after still finds the item through the list.
        /// </summary>
        public static BackgroundQueue SaveQueue { get; }
            = new BackgroundQueue();

        protected static SystemvariableRepository me;
       
        static SystemvariableRepository()
        {
            me = new SystemvariableRepository();
        }

        protected SystemvariableRepository()
        {
        }

        public static Systemvariable Get(object id)
        {
            // Loads the list if it is empty; the lookup is then a linear search of the list, not a
            // database read.
            if (!Systemvariables.Any())
                GetAll();

            return Systemvariables.FirstOrDefault(x => x.ID.Equals(id));
        }
        public static List<Systemvariable> Systemvariables { get; private set; } = new List<Systemvariable>();

        public static IEnumerable<Systemvariable> GetAll()
        {
            if (!Systemvariables.Any())
                Systemvariables = MarcelloDatabase.Instance.GetItems<Systemvariable>().OrderBy(x => x.Name).ToList();

            return Systemvariables;
        }

        // Returns all Sysvars by specific type
        public static IEnumerable<Systemvariable> GetAllByType(int type)
        {            
            // Only these four type codes are filtered, from the shared cache list used by Get and
            // GetAll, which keeps all types.
            if (type == 20 || type == 16 || type == 4 || type == 2)
                return GetAll().Where(x => x.Type == type).ToList();

            return Systemvariables;
        }

        public static void Save(Systemvariable item)
        {
            // The list must be filled before the new item is added; otherwise the list would no
            // longer be empty and GetAll would never load the stored variables.
            if (!Systemvariables.Any())
                GetAll();

            // Stamped when Save is called, not when the queued write runs.
            item.DateUpdated = DateTime.Now;
            SaveQueue.QueueTask(() =>
            {
                MarcelloDatabase.Instance.SaveItem(item);                
            });
            // die neue Variable (die noch nicht in Systemvariables ist in diese liste adden
            if (!Systemvariables.Any(x => x.ID == item.ID))
                Systemvariables.Add(item);
            else
            {
                // Remove followed by Add moves the entry to the end, so after a save the list is
                // no longer in name order.
                Systemvariables.Remove(item);
                Systemvariables.Add(item);
            }
        }

        public static void Delete(Systemvariable item)
        {
            if (!Systemvariables.Any())
                GetAll();

            // Unlike Save, the database delete runs at once on the calling thread, before the item
            // leaves the list.
            MarcelloDatabase.Instance.DeleteItem(item);
            Systemvariables.Remove(item);
        }

        /// <summary>
        /// Makes an overlapping SyncWithCcu call return at once. The finally block of the call that
        /// set it clears it, also after the early return for a missing screen.
        /// </summary>
        public static bool SyncWorking { get; set; } = false;

        public static void SyncWithCcu(Settings settings, Guid? currentViewId)
        {
            // Records whether this call set SyncWorking, so a call that returned early because
            // another sync was running does not clear the flag in finally.
            bool syncStarted = false;
            try
            {
                // The lock on me makes the check and the set of SyncWorking one step, so only one
                // caller at a time can start a sync.
                lock (me)
                {
                    if (SyncWorking || !currentViewId.HasValue)
                        return;

                    SyncWorking = syncStarted = true;
                }

                var currentView = ViewRepository.Get(currentViewId);

                if (currentView == null)
                    return;



                // With 4 columns and 3 rows, maxItemNo is 12 and only cells with ItemNo 0 to 11
                // are synced.
                var maxItemNo = currentView.Layout.Columns * currentView.Layout.Rows;
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();

                var currentGridItems = GridDisplayItemRepository.GetAll().Where(x => x.ViewId == currentViewId && x.ItemNo < maxItemNo).ToList();

                var _localUsedDisplayGridItemsForSystemVars = currentGridItems.Where(x => x.ClassTypeOfDataForView == typeof(Systemvariable)).ToList();
                var systemvariablesAll = GetAll().ToList();
                var systemvariables = systemvariablesAll.Where(x => x.CcuSerialNumber == settings.Ccu.Serialnumber).ToList();
                // A variable is synced if a shown cell displays it through IdOfDataForView or uses
                // it for its icon through SystemvariableIdForIcon.
                systemvariables = systemvariables.Where(x => _localUsedDisplayGridItemsForSystemVars.Any(y => y.IdOfDataForView == x.ID) || _localUsedDisplayGridItemsForSystemVars.Any(c => c.SystemvariableIdForIcon == x.ID)).ToList();

                Console.WriteLine("Got local system variables in " + stopwatch.Elapsed.TotalSeconds + " Sek...");
                stopwatch.Restart();

                Console.WriteLine("Get systemvarialbes by list from ccu in " + stopwatch.Elapsed.TotalSeconds + " Sek...");
                stopwatch.Restart();

                // For a variable named Temp the script adds three lines, STARTTempSTART, the state
                // of dom.GetObject('Temp') and ENDTempEND, so the one reply can be split up per
                // variable.
                string script = "";
                for (int i = 0; i < systemvariables.Count; i++)
                {
                    string sysvar = systemvariables[i].Name;
                    script += "WriteLine('START" + sysvar + "START');";
                    script += "WriteLine(dom.GetObject('"+ sysvar +"').State());";
                    script += "WriteLine('END" + sysvar + "END');";
                }

                ScriptProxy scriptProxy = new ScriptProxy(SettingsRepository.Get(false).Ccu, -1);                
                var result = scriptProxy.Invoke(script, false);
                                
                for (int i = 0; i < systemvariables.Count; i++)
                {
                    string sysvar = systemvariables[i].Name;
                    // Takes the text between this variable's two markers; Trim then drops the
                    // surrounding whitespace, such as the line breaks that WriteLine adds.
                    string valueFromCcu = result.ResponseText.Between("START" + sysvar + "START", "END" + sysvar + "END");
                    string decodedAndCorrectedResult = valueFromCcu.ReplaceWebSpecialCharsWithCorrect().Trim();

                    bool isZz_Statusanzeige = sysvar.Contains("zz_Statusanzeige");

                    if (systemvariables[i].Type == 4)
                    {
                        // Variables of Type 4 are parsed as numbers and rounded to two places,
                        // with midpoints away from zero; for example 21.456 becomes 21.46 and
                        // 0.125 becomes 0.13.
                        decodedAndCorrectedResult = EasyConvert.ToString(Math.Round(decodedAndCorrectedResult.ToDoubleWithCommaDot(), 2, MidpointRounding.AwayFromZero));
                    }

                    systemvariables[i].LastValue = decodedAndCorrectedResult;
                    systemvariables[i].Value = decodedAndCorrectedResult;
                    
                    // Goes through the queued Save, so each value reaches the list at once and the
                    // database later.
                    Save(systemvariables[i]);

                    
                }

                Console.WriteLine("SyncWithCcu saved sys vars in " + stopwatch.Elapsed.TotalSeconds + " Sek...");
                stopwatch.Stop();
            }
            catch (System.Exception ex)
            {
                // Any failure ends the whole sync with one console line; values saved before it
                // stay saved or queued.
                Console.WriteLine("!!!>>> Error in SyncWithCcu Systemvariables: " + ex.Message);
            }
            finally
            {
                if (syncStarted)
                    SyncWorking = false;
            }
        }        
    }
}
