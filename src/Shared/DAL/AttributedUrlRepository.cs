/*
 * Passes AttributedUrl reads, writes and deletes straight to the shared MarcelloDatabase instance
 * through static methods, with no caching, ordering or validation of its own.
 */
using BraraNo.Shared.BL;
using BraraNo.Shared.DL;
using System.Collections.Generic;

namespace BraraNo.Shared.DAL
{
    public class AttributedUrlRepository
    {
        /// <summary>
        /// Set once by the static constructor; none of the static methods read it.
        /// </summary>
        protected static AttributedUrlRepository me;

        static AttributedUrlRepository()
        {
            me = new AttributedUrlRepository();
        }

        protected AttributedUrlRepository()
        {

        }

        public static AttributedUrl Get(object id)
        {
            return MarcelloDatabase.Instance.GetItem<AttributedUrl>(id);
        }

        /// <summary>
        /// Returns the database's sequence as it comes, with no sorting and no copy into a list.
        /// </summary>
        public static IEnumerable<AttributedUrl> GetAll()
        {
            return MarcelloDatabase.Instance.GetItems<AttributedUrl>();
        }


        public static void Save(AttributedUrl item)
        {
            MarcelloDatabase.Instance.SaveItem<AttributedUrl>(item);
        }

        public static void Delete(AttributedUrl item)
        {
            MarcelloDatabase.Instance.DeleteItem<AttributedUrl>(item);
        }
    }
}
