/*
 * Stores ParameterDescription records, the device parameters whose values the device sync
 * refreshes, in the shared MarcelloDatabase instance, and adds a lookup by channel address and
 * value key. Saving normalises the record before it is written.
 */
using BraraNo.Shared.BL;
using BraraNo.Shared.DL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace BraraNo.Shared.DAL
{
    public class ParameterDescriptionRepository
    {
        protected static ParameterDescriptionRepository me;

        static ParameterDescriptionRepository()
        {
            me = new ParameterDescriptionRepository();
        }

        protected ParameterDescriptionRepository()
        {

        }
        public static ParameterDescription Get(object id)
        {
            return MarcelloDatabase.Instance.GetItem<ParameterDescription>(id);
        }


        public static async Task<ParameterDescription> GetAsync(object id)
        {
            var item = await Task.Run(() =>
            {
                return Get(id);
            });

            return item;
        }

        public static IEnumerable<ParameterDescription> GetAll()
        {
            // Copied into a list so callers such as DeviceRepository.SyncWithCcu filter a fixed
            // snapshot.
            return MarcelloDatabase.Instance.GetItems<ParameterDescription>().ToList();
        }

        public static IEnumerable<ParameterDescription> GetByFilter(string channelAddress, string valueKey)
        {
            // Compares against ValueKeyFiltered, not the raw value key, so the caller must pass
            // the filtered form.
            return MarcelloDatabase.Instance.GetItemsByFilter<ParameterDescription>(x => x.ChannelAddress == channelAddress && x.ValueKeyFiltered == valueKey);            
        }


        public static void Save(ParameterDescription item)
        {
            item.DateUpdated = DateTime.Now;
            // HTML entities in Value and Unit are decoded on every save; for example "&deg;C"
            // becomes "°C" and "&amp;" becomes "&".
            item.Value = WebUtility.HtmlDecode(item.Value);
            item.Unit = WebUtility.HtmlDecode(item.Unit);
            MarcelloDatabase.Instance.SaveItem<ParameterDescription>(item);
        }

        public static void Delete(ParameterDescription item)
        {
            MarcelloDatabase.Instance.DeleteItem<ParameterDescription>(item);
        }

        public static void Delete(Guid id)
        {
            // Loads the record by id first and hands it to the item overload of Delete.
            Delete(Get(id));
        }
    }
}
