/*
 * Holds a timestamp, action text, user, host and organisation name as settable properties, with no
 * logic.
 */
namespace IPO_SO_Persistent
{
	using System;
	using System.Data.Entity;
	public sealed class  CleanHistoryItem 
	{
		public DateTime DateTs { get; set; }
		public string Action { get; set; }
		public string UserIpo { get; set; }
		public string Host { get; set; }
		public string UserIpoOrgName { get; set; }
	}
}
