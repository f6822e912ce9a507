/*
 * Loads and stores GridDisplayItem records, the cells placed on a view, through the shared
 * MarcelloDatabase instance. The synchronous methods pass exceptions on to the caller. The async
 * ones run on the thread pool and turn any exception into a null result, so their callers must
 * check for null rather than catch.
 */
using BraraNo.Shared.BL;
using BraraNo.Shared.DL;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BraraNo.Shared.DAL
{
    public class GridDisplayItemRepository
    {
        protected static GridDisplayItemRepository me;

        public List<GridDisplayItem> Items { get; set; } = new List<GridDisplayItem>();

        static GridDisplayItemRepository()
        {
            me = new GridDisplayItemRepository();
        }

        protected GridDisplayItemRepository()
        {

        }

        /// <summary>
        /// Not declared async: the Task from Task.Run is returned directly, and a failing lookup
        /// yields a null item instead of a faulted task.
        /// </summary>
        public static Task<GridDisplayItem> GetAsync(object id)
        {
            var item = Task.Run(() =>
            {
                try
                {
                    return Get(id);
                }
                catch
                {
                    return null;
                }
            });

            return item;
        }

        public static GridDisplayItem Get(object id)
        {
            return MarcelloDatabase.Instance.GetItem<GridDisplayItem>(id);
        }

        public static async Task<List<GridDisplayItem>> GetByViewId(Guid viewId)
        {
            // ConfigureAwait(false) lets the rest of the method resume on any thread instead of
            // the caller's context.
            var item = await Task.Run(() =>
            {
                try
                {
                    // The ViewId filter runs inside the database call; the null-conditional covers
                    // a null result, which then comes back as null rather than as an empty list.
                    var all = MarcelloDatabase.Instance.GetItemsByFilter<GridDisplayItem>(x => x.ViewId == viewId)?.ToList();

                    return all;
                }
                catch
                {
                    return null;
                }

            }).ConfigureAwait(false);

            return item;
        }

        public static async Task<List<GridDisplayItem>> GetAllAsync()
        {
            var all = await Task.Run(() =>
            {
                try
                {
                    return MarcelloDatabase.Instance.GetItems<GridDisplayItem>()?.ToList();
                }
                catch
                {
                    return null;
                }

            }).ConfigureAwait(false);

            return all;
        }

        /// <summary>
        /// Unlike GetAllAsync, this returns the database sequence without copying it and lets
        /// exceptions through.
        /// </summary>
        public static IEnumerable<GridDisplayItem> GetAll()
        {
            return MarcelloDatabase.Instance.GetItems<GridDisplayItem>();
        }

        public static void Save(GridDisplayItem item)
        {            
            MarcelloDatabase.Instance.SaveItem<GridDisplayItem>(item);            
        }

        public static void Delete(GridDisplayItem item)
        {
            MarcelloDatabase.Instance.DeleteItem<GridDisplayItem>(item);
        }
    }
}
