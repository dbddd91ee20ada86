/*
 * Immutable description of one cleaning candidate, built by FindDataToCleanAsync. IdNumber and
 * SentOperation are set later from within the assembly, and CleanByMonthAsync groups items by
 * Kind.
 */
using System;

namespace IPO_SO_Persistent
{
	using IPO_SO_Shared;

	public sealed class ItemToClean
	{


		public ItemToClean(int id, ObjToDeleteKind kind, DateTime createDate, string orgName, string rcInfo)
		{
			Id = id;
			Kind = kind;
			CreateDate = createDate;
			Organiz = orgName;
			RcInfo = rcInfo;
		}

		public int Id { get; }
		public ObjToDeleteKind Kind { get; }
		public DateTime CreateDate { get; }
		public string RcInfo { get; }

		public string IdNumber { get; internal set; }
		public string SentOperation { get; internal set; }
		public string Organiz { get; }
	}
}
