/*
 * Persists one row linking a start package to a start-package component by their IDs, with its own
 * auto-increment key.
 */
using System.Json;
using BraraNo.Shared.BL.Attributes;
using BraraNo.Shared.BL.Contracts;
using BraraNo.Shared.DL.SQLite;

namespace BraraNo.Shared.BL
{
	public  class StartPackageComponents: IBusinessEntity
	{	
		[PrimaryKey, AutoIncrement]		
		public int ID { get; set; }
				
		public int StartPackageId { get; set; }

		public int StartPackageComponentId { get; set; }
	}
}
