/*
 * Forwards EasyDoorbellCamera lookups, listing, saving and deletion to the shared
 * MarcelloDatabase.Instance through static methods, offering both a blocking save and a
 * thread-pool save that reports success as a bool.
 */
using BraraNo.Shared.BL;
using BraraNo.Shared.DL;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BraraNo.Shared.DAL
{
    public class EasyDoorbellCameraRepository
    {
        #region Singleton + Ctor
        protected static EasyDoorbellCameraRepository me;

        static EasyDoorbellCameraRepository()
        {
            me = new EasyDoorbellCameraRepository();
        }

        protected EasyDoorbellCameraRepository()
        {
        }
        #endregion

        static public EasyDoorbellCamera Get(object id)
        {
            return MarcelloDatabase.Instance.GetItem<EasyDoorbellCamera>(id);
        }

        static public IEnumerable<EasyDoorbellCamera> GetAll()
        {
            return MarcelloDatabase.Instance.GetItems<EasyDoorbellCamera>();
        }

        /// <summary>
        /// Any exception from the database is caught and returned as false, so callers of this
        /// method never see the error itself.
        /// </summary>
        static public Task<bool> SaveAsync(EasyDoorbellCamera item)
        {
            return Task.Run(() =>
            {
                try
                {
                    MarcelloDatabase.Instance.SaveItem<EasyDoorbellCamera>(item);
                    return true;
                }
                catch
                {
                    return false;
                }
            });
        }
        /// <summary>
        /// Blocking variant: it runs on the caller's thread and exceptions propagate.
        /// </summary>
        static public void Save(EasyDoorbellCamera item)
        {
            MarcelloDatabase.Instance.SaveItem<EasyDoorbellCamera>(item);
        }

        static public void Delete(EasyDoorbellCamera item)
        {
            MarcelloDatabase.Instance.DeleteItem<EasyDoorbellCamera>(item);
        }
    }
}
