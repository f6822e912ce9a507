/*
 * Loads and stores View records, the screens whose layout and cells the sync methods read, through
 * the shared MarcelloDatabase instance. The async variants run on the thread pool with
 * ConfigureAwait(false). GetAllAsync and SaveAsync turn exceptions into null or false, while the
 * synchronous methods let them through.
 */
using BraraNo.Shared.BL;
using BraraNo.Shared.DL;
using HomeMatic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BraraNo.Shared.DAL
{
    public class ViewRepository
    {
        protected static ViewRepository me;
        static ViewRepository()
        {
            me = new ViewRepository();
        }

        protected ViewRepository()
        {

        }

        public static async Task<View> GetAsync(object id)
        {
            var item = await Task.Run(() =>
            {
                // Exceptions from Get are not caught here, so they surface from the awaited task.
                return Get(id);
            }).ConfigureAwait(false);

            return item;
        }

        public static View Get(object id)
        {
            return MarcelloDatabase.Instance.GetItem<View>(id);
        }

        public static async Task<List<View>> GetAllAsync()
        {
            var all = await Task.Run(() =>
            {
                try
                {
                    // Only this async list is sorted by Index; GetAll returns the database order.
                    return MarcelloDatabase.Instance.GetItems<View>().OrderBy(x => x.Index).ToList();
                }
                catch
                {
                    return null;
                }

            }).ConfigureAwait(false);

            return all;
        }

        public static IEnumerable<View> GetAll()
        {
            return MarcelloDatabase.Instance.GetItems<View>();
        }        

        public static async Task<bool> SaveAsync(View item)
        {
            // Gives true once SaveItem finishes without throwing, and false on any exception,
            // whose details are then lost.
            var erfolg = await Task.Run(() =>
            {
                try
                {
                    MarcelloDatabase.Instance.SaveItem(item);
                    return true;
                }
                catch
                {
                    return false;
                }
            }).ConfigureAwait(false);

            return erfolg;
        }


        public static void Save(View item)
        {
            MarcelloDatabase.Instance.SaveItem(item);
        }

        public static void Delete(View item)
        {
            MarcelloDatabase.Instance.DeleteItem(item);
        }
    }
}
