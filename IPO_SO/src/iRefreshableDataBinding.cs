using System.Threading.Tasks;

namespace IPO_SO
{
	/// <summary>
	/// интерфейс который позволяет перезагружать данные в представлении 
	/// </summary>
	interface IRefreshableUserControl
	{
		Task RefreshDataInViewModelAsync();
	}

	/// <summary>
	/// интерфейс который позволяет перезагружать данные в модели представления
	/// </summary>
	interface IRefreshableViewModel
	{
		Task RefreshDataAsync();
	}

	/// <summary>
	/// интерфейс для разработчиков, позволяет пользоваасться необходимой логикой с опаздыванием для обновления ObservableCollections
	/// </summary>
	interface IOnShow
	{
		void OnShow();
	}

	/// <summary>
	/// интерфейс который позволяет проверить, можно ли покинуть текущий режим
	/// </summary>
	interface ICanLeave
	{
		bool CanLeaveMode(out string denyReason);
	}
}
