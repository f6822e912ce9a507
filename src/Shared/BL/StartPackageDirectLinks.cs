/*
 * Persists one row linking a start package to a start-package direct link by their IDs.
 */
using BraraNo.Shared.BL.Contracts;
using BraraNo.Shared.DL.SQLite;

namespace BraraNo.Shared.BL
{
	public  class StartPackageDirectLinks: IBusinessEntity
	{	
		[PrimaryKey, AutoIncrement]		
		public int ID { get; set; }
				
		public int StartPackageId { get; set; }

		public int StartPackageDirectLinkId { get; set; }
	}
}
