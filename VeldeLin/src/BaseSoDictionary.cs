/*
 * Each concrete subclass is a dictionary of kind-specific items read from a JSON file named after
 * its DictionaryKind, reached through a lazily created instance per type. Lookups stream the file
 * with JsonTextReader, read each JSON object as a token and deserialize only the ones they need.
 * Code and SOATO lookups remember hits in two separate caches that start out null and are created
 * on first use. FindByAsync and GetAll never touch those caches. UpdateInfo fills FileExists,
 * Size, Updated and Status; until it runs, those properties keep their default values.
 */
namespace VeldeLin
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Threading.Tasks;
    using IPO_SO_Shared;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>Базовый справочник СО, хранящийся в файле json</summary>
    /// <typeparam name="D">тип справочника</typeparam>
    /// <typeparam name="T">тип элемента справочника</typeparam>
    public abstract class BaseSoDictionary<D, T> : ISoDictionary
        where T : class, ISoDictionaryItem
    {
        /// <summary>Путь к файлу справочника</summary>
        public readonly string DictionaryFilePath;

        /// <summary>Кэш элементов по коду СОАТО</summary>
        public Dictionary<string, T> CacheBySOATO;

        /// <summary>Кэш элементов по коду</summary>
        public Dictionary<int, T> CacheByCode;

        /// <summary>
        /// The field is static in a generic class, so each closed type, one per D, holds its own
        /// instance.
        /// </summary>
        private static D instance;

        /// <summary>Экземпляр справочника</summary>
        public static D Instance
        {
            get
            {
                if (instance == null)
                {
                    // Needs D to have a public parameterless constructor; every shown subclass
                    // passes itself as D and has one.
                    instance = Activator.CreateInstance<D>();
                }

                return instance;
            }
        }

        /// <summary>Конструктор</summary>
        /// <param name="kind">вид справочника</param>
        protected BaseSoDictionary(DictionaryKind kind)
        {
            this.Kind = kind;
            // Name is the enum member name and is also the file stem, e.g. kind ReCountries gives
            // ReCountries.json under AppFolders.PathToDictionaries.
            this.Name = this.Kind.ToString();
            this.Caption = this.Kind.GetCaption();
            this.DictionaryFilePath = Path.Combine(AppFolders.PathToDictionaries, $"{this.Kind}.json");
        }

        /// <summary>Получить все элементы справочника</summary>
        /// <returns>элементы справочника</returns>
        public List<T> GetAll()
        {
            // Reads the whole file on every call and leaves both caches as they are.
            List<T> items = new List<T>();
            using (StreamReader sr = new StreamReader(this.DictionaryFilePath))
            {
                using (JsonTextReader reader = new JsonTextReader(sr))
                {
                    while (reader.Read())
                    {
                        // ReadFrom consumes the whole object, nested objects included, so nested
                        // objects are never visited as separate items. When the root is an array,
                        // each element becomes one item.
                        if (reader.TokenType == JsonToken.StartObject)
                        {
                            JToken token = JToken.ReadFrom(reader);
                            // Converting the token back to a string lets JsonConvert apply its
                            // normal property mapping to T.
                            T item = JsonConvert.DeserializeObject<T>(token.ToString());
                            items.Add(item);
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>Найти элемент по коду с использованием кэша</summary>
        /// <param name="code">код</param>
        /// <returns>элемент или null</returns>
        public T FindByCodeUsingCache(int code)
        {
            // The cache is created lazily, so it stays null until the first lookup by code.
            if (this.CacheByCode == null)
            {
                this.CacheByCode = new Dictionary<int, T>();
            }

            if (this.CacheByCode.TryGetValue(code, out T cached))
            {
                return cached;
            }

            // On a miss the file is scanned from the start. Codes that are not found are not
            // cached, so every repeated miss reads the whole file again.
            using (StreamReader sr = new StreamReader(this.DictionaryFilePath))
            {
                using (JsonTextReader reader = new JsonTextReader(sr))
                {
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonToken.StartObject)
                        {
                            JToken token = JToken.ReadFrom(reader);
                            int tokenCode = token["code"].Value<int>();
                            // The first object whose code matches wins; later duplicates in the
                            // file are never read.
                            if (tokenCode == code)
                            {
                                T item = JsonConvert.DeserializeObject<T>(token.ToString());
                                try
                                {
                                    // Any exception thrown by Add is swallowed, so the item just
                                    // read is still returned.
                                    this.CacheByCode.Add(code, item);
                                }
                                catch
                                {
                                }

                                return item;
                            }
                        }
                    }
                }
            }

            return default(T);
        }

        /// <summary>Найти элемент по коду СОАТО</summary>
        /// <param name="soato">код СОАТО</param>
        /// <returns>элемент или null</returns>
        public T FindBy_SOATO(string soato)
        {
            T result = default(T);
            // A null or empty SOATO returns null at once, before the cache is created.
            if (string.IsNullOrEmpty(soato))
            {
                return result;
            }

            // The trimmed key is used both for the cache and for the file comparison. File values
            // are compared untrimmed and case-sensitively, so input " 5 " matches a stored "5" but
            // not a stored " 5".
            string key = soato.Trim();
            if (this.CacheBySOATO == null)
            {
                this.CacheBySOATO = new Dictionary<string, T>();
            }

            if (this.CacheBySOATO.TryGetValue(key, out T cached))
            {
                return cached;
            }

            using (StreamReader sr = new StreamReader(this.DictionaryFilePath))
            {
                using (JsonTextReader reader = new JsonTextReader(sr))
                {
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonToken.StartObject)
                        {
                            JToken token = JToken.ReadFrom(reader);
                            JToken soatoToken = token["soato"];
                            // Objects without a "soato" key are skipped.
                            if (soatoToken != null)
                            {
                                string value = soatoToken.Value<string>();
                                if (value == key)
                                {
                                    result = JsonConvert.DeserializeObject<T>(token.ToString());
                                    // Guards Add against a key that is already present in the
                                    // cache.
                                    if (!this.CacheBySOATO.ContainsKey(key))
                                    {
                                        this.CacheBySOATO.Add(key, result);
                                    }

                                    // An item found here goes only into CacheBySOATO, so a later
                                    // lookup by code still reads the file.
                                    return result;
                                }
                            }
                        }
                    }
                }
            }

            return default(T);
        }

        /// <summary>Найти элемент по значению поля</summary>
        /// <typeparam name="F">тип значения</typeparam>
        /// <param name="fileldToSearch">поле для поиска</param>
        /// <param name="valueToFind">искомое значение</param>
        /// <returns>элемент или null</returns>
        public async Task<T> FindByAsync<F>(FindByFieldKind fileldToSearch, F valueToFind)
        {
            // The scan runs on a thread-pool thread so the caller is not blocked. Nothing is
            // cached, so each call reads the file again.
            T result = await Task.Run(() =>
            {
                string fieldName = fileldToSearch.ToString();
                using (StreamReader sr = new StreamReader(this.DictionaryFilePath))
                {
                    using (JsonTextReader reader = new JsonTextReader(sr))
                    {
                        while (reader.Read())
                        {
                            if (reader.TokenType == JsonToken.StartObject)
                            {
                                JToken token = JToken.ReadFrom(reader);
                                // The enum member name must equal the JSON key exactly. An object
                                // missing that key or holding null in it is skipped. The first
                                // match is returned.
                                JToken fieldToken = token[fieldName];
                                // Value<F> converts the JSON value to F before Equals compares it.
                                // For example, F = int with valueToFind 7 matches an object
                                // holding "code": 7 in the field named by fileldToSearch.
                                if (fieldToken != null && fieldToken.Type != JTokenType.Null && fieldToken.Value<F>().Equals(valueToFind))
                                {
                                    return JsonConvert.DeserializeObject<T>(token.ToString());
                                }
                            }
                        }
                    }
                }

                return default(T);
            });

            return result;
        }

        /// <summary>Вид справочника</summary>
        public DictionaryKind Kind { get; }

        /// <summary>Имя справочника</summary>
        public string Name { get; }

        /// <summary>Заголовок справочника</summary>
        public string Caption { get; }

        /// <summary>Обновить сведения о файле справочника</summary>
        public void UpdateInfo()
        {
            Debug.WriteLine("ReadFromFile " + this.DictionaryFilePath);
            this.FileExists = File.Exists(this.DictionaryFilePath);
            if (this.FileExists)
            {
                FileInfo fi = new FileInfo(this.DictionaryFilePath);
                // Integer division in KB with a +1000 byte offset: 0 bytes gives 0, 23 bytes gives
                // 0, 24 bytes gives 1, 2048 bytes gives 2 and 100000 bytes gives 98.
                this.Size = (fi.Length + 1000L) / 1024L;
                this.Updated = fi.LastWriteTime;
            }
            else
            {
                this.Size = 0L;
                this.Updated = null;
            }

            // Updated.Value cannot be null here, because Updated was set from the file whenever
            // the file exists.
            if (this.FileExists)
            {
                TimeSpan age = DateTime.Today - this.Updated.Value.Date;
                // Only strictly more than 30 days counts as Outdated. A file last written 30 days
                // before today is Actual; 31 days before is Outdated. The time of day is dropped
                // from both dates.
                this.Status = age.TotalDays > 30d
                    ? DictionaryStatusKind.Outdated
                    : DictionaryStatusKind.Actual;
            }
            else
            {
                // StatusStr is never set here and keeps whatever value it had before.
                this.Status = DictionaryStatusKind.NotExists;
            }
        }

        /// <summary>Размер файла в КБ</summary>
        public long Size { get; set; }

        /// <summary>Дата обновления файла</summary>
        public DateTime? Updated { get; set; }

        /// <summary>Получить путь к файлу справочника</summary>
        /// <returns>путь к файлу</returns>
        public string GetPath() =>
            this.DictionaryFilePath;

        /// <summary>Существует ли файл справочника</summary>
        public bool FileExists { get; set; }

        /// <summary>Статус справочника</summary>
        public DictionaryStatusKind Status { get; set; }

        /// <summary>Статус справочника строкой</summary>
        public string StatusStr { get; set; }
    }
}
