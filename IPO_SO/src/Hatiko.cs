/*
 * Holds the one Delo provider of the application. Init must run before CheckVers: it chooses the
 * provider by API kind and throws if one is already set. CheckVers asks the provider to compare
 * database and client versions, and it logs and shows any failure instead of throwing.
 */
using EdDelo;
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Shared;
using System;

namespace IPO_SO {
	static class Hatiko {
		static DeloApiKind _ApiKind;
		static IDeloProvider _CurrentProvider;
		public static DeloApiKind ApiKind => _ApiKind;
		public static IDeloProvider CurrentProvider => _CurrentProvider;


		public static void Init(DeloApiKind apiKind) {
			if (_CurrentProvider != null) throw new Exception("Провайдер уже инициализирован");
			_ApiKind = apiKind;
			_CurrentProvider = DeloProviderMgr.GetProvider(_ApiKind, AppTag.СПОДД);
		}

		public static void CheckVers() {
			try {
				// In dev mode, SED version incompatibility is hidden before the check runs.
				CustomStorageFlags.HideSedVersionIncompatibility = AppVariables.DevMode;
				Hatiko.CurrentProvider.CheckVersions();
			}
			catch (Exception e) {
				Trace__Logger.Instance.WriteDevLine("Проверка версий бд/клиента: " + e.GetRootMessage());
				EdMessa.ShowWarning(e.GetRootMessage(), "Внимание");
			}
		}
	}
}
