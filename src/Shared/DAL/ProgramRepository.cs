/*
 * Keeps Program records in the shared MarcelloDatabase instance, lists them by name and stamps the
 * update time on each save.
 */
using BraraNo.Shared.BL;
using BraraNo.Shared.DL;
using System.Collections.Generic;
using System.Linq;

namespace BraraNo.Shared.DAL
{
    public class ProgramRepository
    {
        protected static string dbLocation;

        protected static ProgramRepository me;

        static ProgramRepository()
        {
            me = new ProgramRepository();           
        }

        protected ProgramRepository()
        {
            
        }

        public static Program Get(object id)
        {
            return MarcelloDatabase.Instance.GetItem<Program>(id);
        }

        public static IEnumerable<Program> GetAll()
        {
            // The ordering is deferred, so the sort runs again each time the result is enumerated.
            return MarcelloDatabase.Instance.GetItems<Program>().OrderBy(x => x.Name);            
        }


        public static void Save(Program item)
        {
            item.DateUpdated = System.DateTime.Now;
            // The generic type is inferred from item, so this is the same call as
            // SaveItem<Program>.
            MarcelloDatabase.Instance.SaveItem(item);
        }

        public static void Delete(Program item)
        {
            MarcelloDatabase.Instance.DeleteItem(item);
        }
    }
}
