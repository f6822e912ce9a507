/*
 * Stored user record whose integer ID the database assigns on insert, holding CloudMatic
 * credentials and login flags.
 */
using BraraNo.Shared.DL.SQLite;

namespace BraraNo.Shared.BL
{
    public class User : Contracts.IBusinessEntity
    {
        [PrimaryKey, AutoIncrement]

        public int ID { get; set; }

        public int CloudMaticId { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public bool AutoLogin { get; set; }

        public bool Default { get; set; }
    }
}
