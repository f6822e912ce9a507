/*
 * Static data-access facade for ClockWidget: each method passes the id or item unchanged to the
 * shared MarcelloDatabase.Instance and returns its result, with no caching or error handling. The
 * static constructor fills the protected singleton field me before first use.
 */
using BraraNo.Shared.BL;
using System.Collections.Generic;
using BraraNo.Shared.DL;

namespace BraraNo.Shared.DAL
{
    public class ClockWidgetRepository
    {
        #region Singleton + Ctor
        protected static ClockWidgetRepository me;

        static ClockWidgetRepository()
        {
            me = new ClockWidgetRepository();
        }

        protected ClockWidgetRepository()
        {

        }
        #endregion

        static public ClockWidget Get(object id)
        {
            return MarcelloDatabase.Instance.GetItem<ClockWidget>(id);
        }

        static public IEnumerable<ClockWidget> GetAll()
        {
            return MarcelloDatabase.Instance.GetItems<ClockWidget>();
        }

        static public void Save(ClockWidget item)
        {
            MarcelloDatabase.Instance.SaveItem<ClockWidget>(item);
        }

        static public void Delete(ClockWidget item)
        {
            MarcelloDatabase.Instance.DeleteItem<ClockWidget>(item);
        }
    }
}
