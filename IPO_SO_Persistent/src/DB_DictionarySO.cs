/*
 * Maps SO_Dictionaries rows, each with a caption, DictionaryKind, download time and raw bytes in
 * ZipContent.
 */
namespace IPO_SO_Persistent
{
	using VeldeLin;
	using System;
	using System.ComponentModel.DataAnnotations.Schema;

	/// <summary>
	/// Справочники СО
	/// </summary>
	[Table("SO_Dictionaries")]
	public class DB_DictionarySO : BasePersistent
	{
		public string Caption { get; set; }
		public DictionaryKind Kind { get; set; }
		public DateTime DownloadTs { get; set; }
		public byte[] ZipContent { get; set; }
	}
}
