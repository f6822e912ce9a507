/*
 * Static data-access facade that forwards EasyCam reads, saves and deletes to the shared
 * MarcelloDatabase.Instance. The static constructor creates the protected singleton in me, while
 * the methods themselves are static.
 */
using BraraNo.Shared.BL;
using BraraNo.Shared.DL;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BraraNo.Shared.DAL
{
    public class EasyCamRepository
    {
        #region Singleton + Ctor
        protected static EasyCamRepository me;

        static EasyCamRepository()
        {
            me = new EasyCamRepository();
        }

        protected EasyCamRepository()
        {
        }
        #endregion

        static public EasyCam Get(object id)
        {
            return MarcelloDatabase.Instance.GetItem<EasyCam>(id);
        }

        static public IEnumerable<EasyCam> GetAll()
        {
            return MarcelloDatabase.Instance.GetItems<EasyCam>();
        }

        /// <summary>
        /// Runs the save on the thread pool and turns any exception into a false result, whereas
        /// Save lets exceptions reach the caller.
        /// </summary>
        static public Task<bool> SaveAsync(EasyCam item)
        {
            return Task.Run(() =>
            {
                try
                {
                    MarcelloDatabase.Instance.SaveItem<EasyCam>(item);
                    return true;
                }
                catch
                {
                    return false;
                }
            });
        }
        static public void Save(EasyCam item)
        {
            MarcelloDatabase.Instance.SaveItem<EasyCam>(item);
        }

        static public void Delete(EasyCam item)
        {
            MarcelloDatabase.Instance.DeleteItem<EasyCam>(item);
        }
    }
}
