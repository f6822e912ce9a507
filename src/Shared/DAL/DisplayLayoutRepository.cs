/*
 * Forwards Get, GetAll, Save and Delete for EasyDisplayLayout records straight to the shared
 * MarcelloDatabase instance, with no extra logic.
 */
using BraraNo.Shared.CL;
using BraraNo.Shared.DL;
using System.Collections.Generic;

namespace BraraNo.Shared.DAL
{
    public class DisplayLayoutRepository
    {
        protected static DisplayLayoutRepository me;

        static DisplayLayoutRepository()
        {
            me = new DisplayLayoutRepository();
        }

        protected DisplayLayoutRepository()
        {

        }

        public static EasyDisplayLayout Get(object id)
        {
            return MarcelloDatabase.Instance.GetItem<EasyDisplayLayout>(id);
        }

        /// <summary>
        /// Returns the database's sequence without sorting or copying, so any order comes from the
        /// store.
        /// </summary>
        public static IEnumerable<EasyDisplayLayout> GetAll()
        {
            return MarcelloDatabase.Instance.GetItems<EasyDisplayLayout>();
        }


        /// <summary>
        /// The item goes to the database as given; unlike some repositories here, no update time is
        /// stamped.
        /// </summary>
        public static void Save(EasyDisplayLayout item)
        {
            MarcelloDatabase.Instance.SaveItem<EasyDisplayLayout>(item);
        }

        public static void Delete(EasyDisplayLayout item)
        {
            MarcelloDatabase.Instance.DeleteItem<EasyDisplayLayout>(item);
        }
    }
}
