namespace IPO_SO
{
	using System.Collections.Generic;
	using System.ComponentModel.DataAnnotations;
	using System.Data.Entity;
	using System.Data.Entity.Infrastructure;
	using System.Runtime.CompilerServices;
	using System.Windows;
	using System.Windows.Forms;
	using EdExtensions;
	using EdWpfPack;
	using IPO_SO_Persistent;
	using IPO_SO_Picks;
	using IPO_SO_Shared;
	using VeldeLin;
	using Newtonsoft.Json.Linq;
	using Newtonsoft.Json;

	/// <summary>Базовый класс для VM режимов окна - всё, что показывается одновременно
	/// в одной части области</summary>
	internal abstract class BaseModeVm : BaseSoViewModel, ICanLeave
	{
		/// <summary>Протекает ли выполнение в данный момент</summary>
		public bool Busy
		{
			get => _Busy;
			set
			{
				// AvailByBusy is always kept as the inverse of Busy. Its setter notifies, and the
				// explicit call then notifies it a second time.
				SetPropertyCustom(ref _Busy, value);
				AvailByBusy = !Busy;
				OnPropertyChanged(nameof(AvailByBusy));
			}
		}

		/// <summary>Доступно ли действие - обратное значение [Busy]</summary>
		public bool AvailByBusy
		{
			get => _AvailByBusy;
			set => SetPropertyCustom(ref _AvailByBusy, value);
		}


		/// <inheritdoc />
		public virtual bool CanLeaveMode(out string denyReason)
		{
			denyReason = null;
			return true;
		}

		/// <summary>Проверка на первый показ - если ещё флаг первого показа не установлен - установить
		/// и вернуть true</summary>
		protected bool IsFirstShow()
		{
			// This returns true only on the first call for each instance. Every later call returns
			// false.
			if (_firstShowFlagUsed) return false;
			else
			{
				_firstShowFlagUsed = true;
				return true;
			}
		}

		private bool _firstShowFlagUsed;

		#region Валидация

		protected void AddValidationError(string name, string message)
		{
			// The first message stored for a name is kept. Later messages for the same name are
			// ignored until it is removed.
			if (!_validationErrors.ContainsKey(name))
			{
				_validationErrors.Add(name, message);
			}
		}
		protected void RemoveValidationError(string name)
		{
			if (_validationErrors.ContainsKey(name))
			{
				_validationErrors.Remove(name);
			}
		}

		[JsonIgnore]
		public bool IsHaveValidationErrors
		{
			get
			{
				if (_validationErrors.Count > 0)
				{
					return true;
				}
				return false;
			}
		}

		protected Dictionary<string, string> _validationErrors = new Dictionary<string, string>();


		[JsonIgnore]
		public string Error => null;

		/// <summary>
		/// No error is returned for any column. Validation state is exposed only through
		/// IsHaveValidationErrors.
		/// </summary>
		public virtual string this[string columnName]
		{ get { return null; } }


		#endregion Валидация


		/// <summary>
		/// This starts as true to match the initial Busy value of false.
		/// </summary>
		private bool _AvailByBusy = true;
		private bool _Busy;
	}
}
