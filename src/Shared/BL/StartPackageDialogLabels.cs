/*
 * Persists one row linking a start-package label to a start-package dialog by their IDs.
 */
using BraraNo.Shared.BL.Contracts;
using BraraNo.Shared.DL.SQLite;

namespace BraraNo.Shared.BL
{
    public class StartPackageDialogLabels : IBusinessEntity
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public int StartPackageLabelId { get; set; }

        public int StartPackageDialogId { get; set; }
    }
}
