/*
 * Static data-access layer for PrecenseBeacon records that passes every call straight to the
 * shared MarcelloDatabase.Instance, adding an asynchronous list read.
 */
using BraraNo.Shared.BL;
using BraraNo.Shared.DL;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BraraNo.Shared.DAL
{
    public class PrecenseBeaconRepository
    {
        #region Singleton + Ctor
        protected static PrecenseBeaconRepository me;
        protected static string dbLocation;

        static PrecenseBeaconRepository()
        {
            me = new PrecenseBeaconRepository();
        }

        protected PrecenseBeaconRepository()
        {
        }
        #endregion

        static public PrecenseBeacon Get(object id)
        {
            return MarcelloDatabase.Instance.GetItem<PrecenseBeacon>(id);
        }

        static public IEnumerable<PrecenseBeacon> GetAll()
        {
            return MarcelloDatabase.Instance.GetItems<PrecenseBeacon>();
        }
        static public Task<List<PrecenseBeacon>> GetAllAsync()
        {
            // Materializes the whole sequence into a list on the thread pool, so the database read
            // happens off the caller's thread.
            return Task.Run(() => GetAll().ToList());
        }

        static public void Save(PrecenseBeacon item)
        {
            MarcelloDatabase.Instance.SaveItem<PrecenseBeacon>(item);
        }

        static public void Delete(PrecenseBeacon item)
        {
            MarcelloDatabase.Instance.DeleteItem<PrecenseBeacon>(item);
        }
    }
}
