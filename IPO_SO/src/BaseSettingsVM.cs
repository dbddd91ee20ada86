namespace IPO_SO
{
	using System;
	using System.ComponentModel.DataAnnotations;
	using System.Data.Entity;
	using System.Data.Entity.Infrastructure;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Input;
	using EdExtensions;
	using EdWpfPack;
	using IPO_SO_Shared;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	/// <summary>Базовый класс для VM разделов настроек в Характеристиках</summary>
	internal abstract class BaseSettingsVM : BaseModeVm
	{
		protected BaseSettingsVM()
		{
			// Commands are created only when Statiko.IsRunning; otherwise both command properties
			// stay null.
			if (!Statiko.IsRunning) return;

			// Save is enabled only while there are changes and DenySave is off. Undo depends on
			// GotChanges alone.
			SaveSettingsCommand = new EdRelayCommand(
				async x => await SaveSettingsAsync(),
				x => GotChanges && !DenySave);
			UndoSettingsCommand = new EdRelayCommand(
				async x => await UndoSettingsAsync(),
				x => GotChanges);
		}

		/// <summary>Команда сохранения настроек</summary>
		public ICommand SaveSettingsCommand { get; }

		/// <summary>Команда откатывания настроек</summary>
		public ICommand UndoSettingsCommand { get; }

		/// <summary>Флаг совершения каких-либо изменений в настройках - для отображения/скрытия кнопок сохранения
		/// и отката в интерфейсе</summary>
		public bool GotChanges { get; set; }

		/// <summary>Загружены ли настройки</summary>
		public bool Loaded { get; set; }

		/// <summary>Переопределяемый асинхронный метод сохранения настроек</summary>
		protected virtual Task SaveSettingsAsync() { return Task.FromResult(0); }

		/// <summary>Переопределяемый асинхронный метод откатывания настроек</summary>
		protected virtual Task UndoSettingsAsync() { return Task.FromResult(0); }

		/// <summary>Флаг запрета сохранения настроек - дозволяется соответствующим разделам для
		/// запрета сохранения настроек в определённые моменты выполнения кода (при конфликте
		/// значений свойств для пользовательского интерфейса при конвертации из модели данных и обратно)</summary>
		public bool DenySave
		{
			get => _DenySave;
			// DenySave is in the excluded names below, so changing it never sets GotChanges.
			set => SetPropertyCustom(ref _DenySave, value);
		}

		/// <summary>Событие отката настроек</summary>
		public event EventHandler OnSettingsRolledBack;

		/// <summary>Вызвать событие отката настроек</summary>
		protected void Fire_OnSettingsRolledBack()
		{
			// Sender and arguments are always null, so handlers cannot rely on them.
			this.OnSettingsRolledBack?.Invoke(null, null);
		}

		/// <inheritdoc />
		public override bool CanLeaveMode(out string denyReason)
		{
			// Leaving is blocked while GotChanges is true. Nothing in this class resets
			// GotChanges, so the save or undo overrides must clear it.
			if (GotChanges)
			{
				denyReason = "Настройки были изменены, необходимо их сохранить или откатить.";
				return false;
			}
			else
			{
				denyReason = null;
				return true;
			}
		}

		/// <inheritdoc />
		public override void OnPropertyChanged([CallerMemberName] string callerProperty = "")
		{
			// After the base notification, any property except Busy, AvailByBusy, SoCheckLog,
			// Field_OrgsFilter and DenySave marks changes once Loaded is true. Notifications raised
			// while loading do not count. GotChanges is a plain property, so setting it raises no
			// notification and does not call back in here.
			base.OnPropertyChanged(callerProperty);

			// Отслеживание изменений пользовательских настроек - установка GotChanges
			// в значение true в случае изменений
			if (!callerProperty.EqualsIgnoreCase("Busy")
				&& !callerProperty.EqualsIgnoreCase("AvailByBusy")
				&& !callerProperty.EqualsIgnoreCase("SoCheckLog")
				&& !callerProperty.EqualsIgnoreCase("Field_OrgsFilter")
				&& !callerProperty.EqualsIgnoreCase("DenySave"))
				if (this.Loaded)
					this.GotChanges = true;
		}

		private bool _DenySave;
	}
}
