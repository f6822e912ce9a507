/*
 * Reads and writes DeviceDescription records through the shared MarcelloDatabase instance and
 * refreshes live parameter values from the CCU. SyncWithCcu gets the shown screen from
 * ViewRepository, its cells from GridDisplayItemRepository and the parameters from
 * ParameterDescriptionRepository. It then fetches each value over RpcProxy and saves it back, and
 * that save stamps the update time and HTML-decodes the value.
 */
using BraraNo.Shared.BL;
using BraraNo.Shared.DL;
using BraraNo.Shared.Helpers;
using HomeMatic.Remoting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BraraNo.Shared.DAL
{
    public class DeviceRepository
    {
        protected static string dbLocation;
        public static BackgroundQueue SaveQueue { get; }
            = new BackgroundQueue();

        protected static DeviceRepository me;
        static DeviceRepository()
        {
            me = new DeviceRepository();
        }

        protected DeviceRepository()
        {

        }
        public static DeviceDescription Get(object id)
        {
            return MarcelloDatabase.Instance.GetItem<DeviceDescription>(id);
        }


        /// <summary>
        /// Runs the blocking Get on the thread pool so callers can await it.
        /// </summary>
        public static async Task<DeviceDescription> GetAsync(object id)
        {
            var item = await Task.Run(() =>
            {
                return Get(id);
            });

            return item;
        }

        public static IEnumerable<DeviceDescription> GetAll()
        {
            // Sorted by DeviceType and copied into a list, so callers get a fixed snapshot.
            return MarcelloDatabase.Instance.GetItems<DeviceDescription>().OrderBy(x => x.DeviceType).ToList();
        }


        public static void Save(DeviceDescription item)
        {
            MarcelloDatabase.Instance.SaveItem<DeviceDescription>(item);
        }

        public static void Delete(DeviceDescription item)
        {
            MarcelloDatabase.Instance.DeleteItem<DeviceDescription>(item);
        }

        public static void SyncWithCcu(Settings settings, Guid? currentViewId)
        {
            try
            {
                var currentView = ViewRepository.Get(currentViewId);

                if (currentView == null)
                    return;

                // Cells at or beyond Columns times Rows lie outside the grid; with 3 columns and 4
                // rows, only ItemNo 0 to 11 count.
                var maxItemNo = currentView.Layout.Columns * currentView.Layout.Rows;
                var currentGridItems = GridDisplayItemRepository.GetAll().Where(x => x.ViewId == currentViewId && x.ItemNo < maxItemNo).ToList();
                var deviceItems = ParameterDescriptionRepository.GetAll().Where(x => x.CcuSerialNo == settings.Ccu.Serialnumber).ToList();
                // Keeps only the parameters of this CCU that some shown cell points at through
                // ParameterIdToShow.
                deviceItems = deviceItems.Where(x => currentGridItems.Any(y => y.ParameterIdToShow == x.ID)).ToList();
                for (int i = 0; i < deviceItems.Count; i++)
                {
                    // Each parameter has its own try, so one failing read is logged and the loop
                    // goes on with the next.
                    try
                    {
                        var valueFromCcu = RpcProxy.GetValue(deviceItems[i]);
                        // The old Value moves to LastValue before the new one is written, which
                        // keeps one step of history.
                        deviceItems[i].LastValue = deviceItems[i].Value;
                        deviceItems[i].Value = EasyConvert.ToString(valueFromCcu);
                        ParameterDescriptionRepository.Save(deviceItems[i]);                        
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("!!!>>> Error in SyncWithCcu Devices for " + deviceItems[i].ValueKey + ": " + ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("!!!>>> Error in SyncWithCcu Devices: " + ex.Message);
            }
        }
    }
}
