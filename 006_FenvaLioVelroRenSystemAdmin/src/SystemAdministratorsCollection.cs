/*
 * Holds system administrator records in a typed list built on CollectionBase.
 */
using System.Collections;

namespace FenvaLio.VelroRen.SystemAdmin
{
	public class SystemAdministrator
	{
		public readonly int ID;
		public readonly string UserName;
		public readonly string Password;

		public SystemAdministrator(int id, string userName, string password)
		{
			ID = id;
			UserName = userName;
			Password = password;
		}
	}
	
	public class SystemAdministratorsCollection : CollectionBase
	{
		public SystemAdministratorsCollection()
		{
		}

		/// <summary>
		/// Returns the index at which the item was placed.
		/// </summary>
		public int Add(SystemAdministrator sa) { return this.List.Add(sa); }

		public SystemAdministrator this[int index]
		{
			// The as cast yields null if the stored item is not a SystemAdministrator.
			get { return this.List[index] as SystemAdministrator; }
		}
	}
}
