using EdExtensions;
using IPO_SO_Loggers;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;

namespace IPO_SO_Shared {

  public sealed class MyOrgStoredSettings {
    public MyOrgStoredSettings(int id, Guid clientId, string soUrl, string soKey
      , string newOrgVertexDCode, string newOrgVertexName
      , string currentOrgName, string currentOrgUnp, string soAddrDue
      , int? deliveryKindIsn, int? linkForOtozIsn
      , bool autoComplete, int getAppealsPeriod
      , bool unloadAppealWithQuery, bool keepAnonimFlagToRc
      , string orgName, bool getAppealAsPdf, bool selectMainCard) {
      Id = id;
      ClientId = clientId;
      // The URL is normalized with Urlfy. A null soUrl is passed straight to that extension
      // method.
      SO_URL = soUrl.Urlfy();
      SO_KEY = soKey;
      NewOrgVertexDCode = newOrgVertexDCode;
      NewOrgVertexName = newOrgVertexName;
      CurrentOrgName = currentOrgName;
      // A missing UNP becomes an empty string, so consumers can test its length without a null
      // check.
      CurrentOrgUnp = currentOrgUnp ?? string.Empty;
      SoAddrDue = soAddrDue;
      DeliveryKindIsn = deliveryKindIsn;
      LinkForOtozIsn = linkForOtozIsn;
      DoAutoCompleteAfterRegistration = autoComplete;
      GetAppealsPeriodSec = getAppealsPeriod;
      UnloadAppealWithQuery = unloadAppealWithQuery;
      KeepAnonimFlagToRc = keepAnonimFlagToRc;
      OrgName = orgName;
      GetAppealAsPdf = getAppealAsPdf;
      SelectMainCard = selectMainCard;
    }

    public int Id { get; }


    public Guid ClientId { get; }
    /// <summary>
    /// Ссылка на API
    /// </summary>
    public string SO_URL { get; }
    /// <summary>
    /// Ключ доступа к API
    /// </summary>
    public string SO_KEY { get; }

    /// <summary>
    /// наименование кода для Вертикали
    /// организационного узла, куда регистрируется обращение
    /// </summary>
    public string NewOrgVertexDCode { get; }
    public string NewOrgVertexName { get; }

    /// <summary>
    /// наименование нашего юр.лица, если заполнен - устанавливается в качестве доп.фильтра в гриде выбора обращений
    /// к работе
    /// </summary>
    public string CurrentOrgName { get; }
    /// <summary>
    /// УНП нашего юр.лица, если есть - в отправляемом файле регистрации обращения,
    /// запишется в качестве основного
    /// </summary>
    public string CurrentOrgUnp { get; }
    /// <summary>
    /// для заполнения в УИД
    /// </summary>
    public string SoAddrDue { get; }
    /// <summary>
    /// индекс вида доставки ответа по заявлениям
    /// </summary>
    public int? DeliveryKindIsn { get; }
    /// <summary>
    /// внутренная ссылка на таблицу справочника для заполнения УИД
    /// </summary>
    public int? LinkForOtozIsn { get; }
    /// <summary>
    /// параметр для таймера опроса сервера на предмет новых обращений в ИПО
    /// </summary>
    public int GetAppealsPeriodSec { get; }

    /// <summary>
    /// автозавершение в Вертикали для обращений, зарегистрированных через отдельное окно регистрации
    /// </summary>
    public bool DoAutoCompleteAfterRegistration { get; }

    /// <summary>
    /// при выборе обращения с отправкой запроса ICAPP в ИПО, в один пакет ответов добавляются файлы самих обращений
    /// </summary>
    public bool UnloadAppealWithQuery { get; }

    /// <summary>
    /// сотавить ли признак анонимности обращения, пришедшего в ИПО по базе, в регистрационных данных базы ИПО
    /// </summary>
    public bool KeepAnonimFlagToRc { get; }
    /// <summary>
    /// наше юр.лицо, по которому регистрируем обращения
    /// </summary>
    public string OrgName { get; }
    /// <summary>
    /// получать ли обращение из ИПО в формате PDF
    /// </summary>
    public bool GetAppealAsPdf { get; }
    /// <summary>
    /// нужно ли выбирать еще и основную карту среди карт заявлений
    /// </summary>
    public bool SelectMainCard { get; }
  }

  /// <summary>
  /// IO для настроек приложения
  /// </summary>
  public sealed class AppSettingsHelper {

    /// <summary>
    /// The file path is relative to ExecutableFolder, so AppFolders.SetExecutableFolder must run
    /// before any read or save.
    /// </summary>
    const string filePath = "Settings.json";

    private static AppSettingsInJson _Main;
    /// <summary>
    /// Loaded lazily on first access. A missing or unreadable file yields default settings instead
    /// of an exception.
    /// </summary>
    public static AppSettingsInJson Main {
      get {
        if (_Main == null) {
          ReadFromFile();
        }
        return _Main;
      }
    }

    public static bool IsFileExists() {
      var path = Path.Combine(AppFolders.ExecutableFolder, filePath);
      return File.Exists(path);
    }

    public static void ReadFromFile() {
      _Main = GetFromFile();
    }

    /// <summary>
    /// Deserialization errors are only logged, and defaults are returned; saving afterwards would
    /// overwrite the broken file.
    /// </summary>
    public static AppSettingsInJson GetFromFile() {
      var path = Path.Combine(AppFolders.ExecutableFolder, filePath);
      if (File.Exists(path)) {
        try {
          return JsonConvert.DeserializeObject<AppSettingsInJson>(File.ReadAllText(path)) ?? new AppSettingsInJson();
        }
        catch (Exception ex) {
          LoggerBase<Trace__Logger>.Instance.WriteDevLine(ex.GetRootMessage(), nameof(GetFromFile));
        }
      }
      return new AppSettingsInJson();
    }

    public static void SaveToFile(AppSettingsInJson asm) {
      try {
        LoggerBase<Trace__Logger>.Instance.WriteDevLine("stf 1", nameof(SaveToFile));
        string path = Path.Combine(AppFolders.ExecutableFolder, filePath);
        string asm_str = JsonConvert.SerializeObject(asm, Formatting.Indented);
        File.WriteAllText(path, asm_str);
        // This clears Changed on the cached Main, not on asm. It also triggers a load if nothing
        // was read before.
        Main.Connections.DropChanged();
        LoggerBase<Trace__Logger>.Instance.WriteDevLine("stf 2", nameof(SaveToFile));
      }
      catch (Exception ex) {
        LoggerBase<Trace__Logger>.Instance.WriteDevLine(ex.GetRootMessage(), nameof(SaveToFile));
        // Rethrows after logging, so the caller decides how to report a failed write.
        throw;
      }
    }
  }

  /// <summary>
  /// Only the encrypted CacheD and CacheI are serialized. The plain-text password properties carry
  /// JsonIgnore and are decrypted on every read.
  /// </summary>
  public sealed class AppSettingsConnections : BaseBindableViewModelTier2, IDataErrorInfo {
    bool _UseOfficeIni;
    string _DeloServer;
    string _DeloDatabase;
    string _DeloUsername;
    string _DeloPassword;
    string _IpoServer;
    string _IpoDatabase;
    string _IpoUsername;
    string _IpoPassword;
    string _CacheD;
    string _CacheI;

    const string CRYPTO_PRIVATE_KEY = "RSA_PRIVATE_KEY_XML_PLACEHOLDER";
    const string CRYPTO_PUBLIC_KEY = "RSA_PUBLIC_KEY_XML_PLACEHOLDER";

    /// <summary>
    /// Must agree with the key pair. Block sizes in EncryptString and DecryptString are derived
    /// from 1024 bits, which is 128 bytes.
    /// </summary>
    const int CRYPTO_KEY_SIZE = 1024;

    /// <summary>
    /// сами ли подключаться к офисным БД
    /// </summary>
    public bool UseOfficeIni {
      get { return _UseOfficeIni; }
      // Toggling this raises change notifications for the server and database fields, so their
      // validation, which depends on this flag, runs again.
      set {
        SetPropertyCustom(ref _UseOfficeIni, value);
        OnPropertyChanged(nameof(DeloServer));
        OnPropertyChanged(nameof(DeloDatabase));
      }
    }
    public string DeloServer {
      get { return _DeloServer; }
      set { SetPropertyCustom(ref _DeloServer, value); }
    }
    public string DeloDatabase {
      get { return _DeloDatabase; }
      set { SetPropertyCustom(ref _DeloDatabase, value); }
    }
    public string DeloUsername {
      get { return _DeloUsername; }
      set { SetPropertyCustom(ref _DeloUsername, value); }
    }
    [JsonIgnore]
    public string DeloPassword {
      // The password is decrypted from CacheD on each get; _DeloPassword is written but never
      // read.
      get { return DecryptString(CacheD); }
      // Setting the password also replaces CacheD; an empty or null value stores an empty cipher.
      set { SetPropertyCustom(ref _DeloPassword, value); CacheD = EncryptString(value); }
    }
    public string IpoServer {
      get { return _IpoServer; }
      set { SetPropertyCustom(ref _IpoServer, value); }
    }
    public string IpoDatabase {
      get { return _IpoDatabase; }
      set { SetPropertyCustom(ref _IpoDatabase, value); }
    }
    public string IpoUsername {
      get { return _IpoUsername; }
      set { SetPropertyCustom(ref _IpoUsername, value); }
    }
    [JsonIgnore]
    public string IpoPassword {
      // This works the same way as DeloPassword, but through CacheI.
      get { return DecryptString(CacheI); }
      set { SetPropertyCustom(ref _IpoPassword, value); CacheI = EncryptString(value); }
    }
    public string CacheD {
      get { return _CacheD; }
      set { SetPropertyCustom(ref _CacheD, value); }
    }
    public string CacheI {
      get { return _CacheI; }
      set { SetPropertyCustom(ref _CacheI, value); }
    }

    /// <summary>
    /// возвращает строку подключения к БД доставщика в ИПО в соответствии с 
    /// параметрами конфигурации Администратора
    /// </summary>
    /// <param name="srvLogin"></param>
    /// <returns></returns>
    public string GetIpoConnectionString(string srvLogin) {
      // Values are inserted as they are. A password or name containing ';' or '=' changes the
      // meaning of the connection string.
      var cn = $"Data Source={IpoServer};Initial Catalog={IpoDatabase};User ID={srvLogin};Password={IpoPassword};";

      return cn;
    }

    /// <summary>
    /// заполнены ли данные только для подключения к ИПО
    /// </summary>
    /// <returns></returns>
    public bool ConnIpoDataComplete() {
      var result = (!string.IsNullOrWhiteSpace(IpoServer)
                    && !string.IsNullOrWhiteSpace(IpoDatabase)
                    && !string.IsNullOrWhiteSpace(IpoUsername)
                    && !string.IsNullOrWhiteSpace(IpoPassword)
                    );
      return result;
    }

    /// <summary>
    /// заполнены ли данные для коннектов в Office
    /// </summary>
    /// <param name="useGraph"></param>
    /// <returns></returns>
    public bool ConnSedDataComplete(bool useGraph) {
      // With useGraph the database name is not required. With the office ini only credentials are
      // required, and otherwise all four fields are required.
      if (useGraph) {
        return (!string.IsNullOrWhiteSpace(DeloServer)
          && !string.IsNullOrWhiteSpace(DeloPassword)
          && !string.IsNullOrWhiteSpace(DeloUsername)
          );
      }
      else if (UseOfficeIni)
        return (!string.IsNullOrWhiteSpace(DeloPassword)
                      && !string.IsNullOrWhiteSpace(DeloUsername)
                      );
      else
        return (!string.IsNullOrWhiteSpace(DeloServer)
                      && !string.IsNullOrWhiteSpace(DeloDatabase)
                      && !string.IsNullOrWhiteSpace(DeloPassword)
                      && !string.IsNullOrWhiteSpace(DeloUsername)
                      );

    }

    /// <summary>
    /// Implementation of IDataErrorInfo - поведение визуальное пока не отработано
    /// норм вывод будет только после нажатия на Ok и OK не перестает быть активным
    /// </summary>
    /// <param name="columnName"></param>
    /// <returns></returns>
    public override string this[string columnName] {
      get {
        string result = null;
        // Server and database are required only when UseOfficeIni is off. Every other listed field
        // is always required, and unknown names return null.
        switch (columnName) {
          case nameof(DeloServer):
            if (!UseOfficeIni && string.IsNullOrWhiteSpace(DeloServer)) {
              result = "error";
              AddValidationError(columnName, result);
            }
            else
              RemoveValidationError(columnName);
            break;
          case nameof(DeloDatabase):
            if (!UseOfficeIni && string.IsNullOrWhiteSpace(DeloDatabase)) {
              result = "error";
              AddValidationError(columnName, result);
            }
            else
              RemoveValidationError(columnName);
            break;
          case nameof(DeloUsername):
            if (string.IsNullOrWhiteSpace(DeloUsername)) {
              result = "error";
              AddValidationError(columnName, result);
            }
            else
              RemoveValidationError(columnName);
            break;
          case nameof(DeloPassword):
            if (string.IsNullOrWhiteSpace(DeloPassword)) {
              result = "error";
              AddValidationError(columnName, result);
            }
            else
              RemoveValidationError(columnName);
            break;
          case nameof(IpoServer):
            if (string.IsNullOrWhiteSpace(IpoServer)) {
              result = "error";
              AddValidationError(columnName, result);
            }
            else
              RemoveValidationError(columnName);
            break;
          case nameof(IpoDatabase):
            if (string.IsNullOrWhiteSpace(IpoDatabase)) {
              result = "error";
              AddValidationError(columnName, result);
            }
            else
              RemoveValidationError(columnName);
            break;
          case nameof(IpoUsername):
            if (string.IsNullOrWhiteSpace(IpoUsername)) {
              result = "error";
              AddValidationError(columnName, result);
            }
            else
              RemoveValidationError(columnName);
            break;
          case nameof(IpoPassword):
            if (string.IsNullOrWhiteSpace(IpoPassword)) {
              result = "error";
              AddValidationError(columnName, result);
            }
            else
              RemoveValidationError(columnName);
            break;
        }
        // Notifies on every lookup, since each call may have added or removed an error.
        OnPropertyChanged(nameof(IsHaveValidationErrors));
        return result;
      }
    }

    //2022-12-12 шифрование паролей по RSA, строка делится на блоки под размер ключа
    private string EncryptString(string inputString) {
      if (string.IsNullOrEmpty(inputString))
        return string.Empty;

      var rsaCryptoServiceProvider = new System.Security.Cryptography.RSACryptoServiceProvider(CRYPTO_KEY_SIZE);
      rsaCryptoServiceProvider.FromXmlString(CRYPTO_PUBLIC_KEY);

      // With OAEP padding, at most 128 - 42 = 86 plain bytes fit into one 1024-bit block.
      var decryptedBytesCount = 128;
      // UTF-32 uses 4 bytes per character, so a 30-character password gives 120 bytes, split into
      // blocks of 86 and 34 bytes.
      var plainBytes = System.Text.Encoding.UTF32.GetBytes(inputString);
      var maxLength = decryptedBytesCount - 42;   //1024 : 8 = 128 - 42
      int dataLength = plainBytes.Length;
      int iterations = dataLength / maxLength;

      System.Text.StringBuilder sbEncryptedStrings = new System.Text.StringBuilder();
      // The loop uses <=, so an exact multiple of 86 bytes adds a final empty block, which is
      // still encrypted and decrypts to nothing.
      for (int i = 0; i <= iterations; i++) {
        byte[] tempBytes =
          new byte[(dataLength - maxLength * i > maxLength) ? maxLength : dataLength - maxLength * i];
        System.Buffer.BlockCopy(plainBytes, maxLength * i, tempBytes, 0, tempBytes.Length);
        byte[] encryptedBytes = rsaCryptoServiceProvider.Encrypt(tempBytes, true);
        // Reversed for the same byte order that DecryptString undoes; the two must change
        // together.
        Array.Reverse(encryptedBytes);
        // Each 128-byte block becomes exactly 172 Base64 characters, so the blocks can be joined
        // without separators.
        sbEncryptedStrings.Append(Convert.ToBase64String(encryptedBytes));
      }
      return sbEncryptedStrings.ToString();
    }

    private string DecryptString(string inputString) {
      if (string.IsNullOrEmpty(inputString))
        return string.Empty;

      var rsaCryptoServiceProvider = new System.Security.Cryptography.RSACryptoServiceProvider(CRYPTO_KEY_SIZE);
      rsaCryptoServiceProvider.FromXmlString(CRYPTO_PRIVATE_KEY);

      // For a 1024-bit key, 128 % 3 = 2, so the block length is (128 / 3) * 4 + 4 = 42 * 4 + 4 =
      // 172 characters, matching one encrypted block.
      var base64BlockSize = ((CRYPTO_KEY_SIZE / 8) % 3 != 0) ?
        (((CRYPTO_KEY_SIZE / 8) / 3) * 4) + 4 : ((CRYPTO_KEY_SIZE / 8) / 3) * 4;
      // Characters past the last full 172-character block are ignored. Bad Base64 or a wrong key
      // makes the getter throw.
      var iterations = inputString.Length / base64BlockSize;
      var arrayList = new System.Collections.Generic.List<Byte>();
      for (int i = 0; i < iterations; i++) {
        byte[] encryptedBytes = Convert.FromBase64String(inputString.Substring(base64BlockSize * i, base64BlockSize));
        // порядок байт развернут при шифровании, возвращаем его перед расшифровкой
        Array.Reverse(encryptedBytes);
        arrayList.AddRange(rsaCryptoServiceProvider.Decrypt(encryptedBytes, true));
      }
      return System.Text.Encoding.UTF32.GetString(arrayList.ToArray());
    }

  }

}
