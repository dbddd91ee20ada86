/*
 * Records a user's view of a document at ViewTs; Cleaner deletes rows by DocId.
 */
namespace IPO_SO_Persistent


{
	using System;
	using System.ComponentModel.DataAnnotations;

	/// <summary>
	/// Просмотренные входящие/исходящие документы
	/// </summary>
	public class DB_ViewedDoc : TrackedPersistent
	{
		public int DocId { get; set; }
		public int UserId { get; set; }


		public DateTime ViewTs { get; set; }
	}
}
