/*
 * Stores DeviceParameterValues records in the shared MarcelloDatabase instance; reads and deletes
 * pass through unchanged, while saving first stamps the record's update time.
 */
using BraraNo.Shared.BL;
using BraraNo.Shared.DL;
using System;
using System.Collections.Generic;

namespace BraraNo.Shared.DAL
{
    public class DeviceParameterValuesRepository
    {
        protected static DeviceParameterValuesRepository me;

        static DeviceParameterValuesRepository()
        {
            me = new DeviceParameterValuesRepository();
        }

        protected DeviceParameterValuesRepository()
        {

        }

        public static DeviceParameterValues Get(object id)
        {
            return MarcelloDatabase.Instance.GetItem<DeviceParameterValues>(id);
        }

        public static IEnumerable<DeviceParameterValues> GetAll()
        {
            return MarcelloDatabase.Instance.GetItems<DeviceParameterValues>();
        }


        public static void Save(DeviceParameterValues item)
        {
            // Stamped in local time on the caller's own object before the write, so the caller
            // sees the new DateUpdated after Save returns, and it stays stamped even if the write
            // then throws.
            item.DateUpdated = DateTime.Now;
            MarcelloDatabase.Instance.SaveItem<DeviceParameterValues>(item);
        }

        public static void Delete(DeviceParameterValues item)
        {
            MarcelloDatabase.Instance.DeleteItem<DeviceParameterValues>(item);
        }
    }
}
