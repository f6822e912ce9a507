using BraraNo.Shared.BL;
using BraraNo.Shared.DL;
using System.Collections.Generic;

namespace BraraNo.Shared.DAL
{
    /// <summary>
    /// Stores the IP cameras (Camera). Every call reaches the database synchronously, and
    /// exceptions are not caught here.
    /// </summary>
    public class CameraRepository
    {
        protected CameraRepository()
        {
        }

        public static Camera Get(object id)
        {
            return MarcelloDatabase.Instance.GetItem<Camera>(id);
        }

        public static IEnumerable<Camera> GetAll()
        {
            return MarcelloDatabase.Instance.GetItems<Camera>();
        }

        public static void Save(Camera item)
        {
            MarcelloDatabase.Instance.SaveItem<Camera>(item);
        }

        public static void Delete(Camera item)
        {
            MarcelloDatabase.Instance.DeleteItem<Camera>(item);
        }
    }
}
