namespace IPO_SO_Persistent
{
	using System;
	using System.ComponentModel.DataAnnotations.Schema;

	/// <summary>
	/// Журнал действия конкретного имени
	/// </summary>
	[Table("USER_LOGS")]
	public class DB_UserLog : BasePersistent
	{
		/// <summary>
		/// Дата и время действия
		/// </summary>
		public DateTime DateAndTime { get; set; }

		/// <summary>
		/// Логин учетной записи
		/// </summary>
		public string Login { get; set; }
		/// <summary>
		/// Рабочая станция
		/// </summary>
		public string Host { get; set; }
		/// <summary>
		/// Сообщение
		/// </summary>
		public string Message { get; set; }
		/// <summary>
		/// Кэшированное имя организации
		/// </summary>
		public string OrgName { get; set; }

		/// <summary>
		/// The kind of action logged, kept next to the free-text message.
		/// </summary>
		public UserLogKind Kind { get; set; }

	}
}
