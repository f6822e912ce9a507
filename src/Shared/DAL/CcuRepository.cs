/*
 * Gives static access to stored CCU records by forwarding each Get, GetAll, Save and Delete call
 * unchanged to the shared MarcelloDatabase instance.
 */
using BraraNo.Shared.BL;
using BraraNo.Shared.DL;
using System.Collections.Generic;

namespace BraraNo.Shared.DAL
{
    public class CcuRepository
    {
        protected static CcuRepository me;

        static CcuRepository()
        {
            me = new CcuRepository();
        }

        protected CcuRepository()
        {

        }

        public static CCU Get(object id)
        {
            return MarcelloDatabase.Instance.GetItem<CCU>(id);
        }

        /// <summary>
        /// Unlike the view and parameter lists, this result is neither sorted nor copied into a
        /// list.
        /// </summary>
        public static IEnumerable<CCU> GetAll()
        {
            return MarcelloDatabase.Instance.GetItems<CCU>();
        }


        public static void Save(CCU item)
        {
            MarcelloDatabase.Instance.SaveItem<CCU>(item);
        }

        public static void Delete(CCU item)
        {
            MarcelloDatabase.Instance.DeleteItem<CCU>(item);
        }
    }
}
