/*
 * Finds dictionaries by reflection: every non-abstract class in the loaded assemblies that
 * implements ISoDictionary is located, and its singleton is read through the Instance property of
 * its direct base type. InitDictionaries stores these singletons in Current by kind and refreshes
 * their file info. IsAllFilesExists reads that stored state, while GetSoDictionary scans the types
 * again and does not use Current.
 */
namespace VeldeLin
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;


    /// <summary>Контейнер словарей</summary>
    public static class DictionariesContainer
    {
        /// <summary>Существующие(текущие) связи</summary>
        public static Dictionary<DictionaryKind, ISoDictionary> Current;

        // статические конструкторы
        /// <summary>Контейнер словарей</summary>
        static DictionariesContainer() =>
            Current = new Dictionary<DictionaryKind, ISoDictionary>();

        /// <summary>Инициализоровать словари</summary>
        public static void InitDictionaries()
        {
            DateTime ts = DateTime.Now;

            Type[] dict_types = FindTypes();
            foreach (Type dict_type in dict_types)
            {
                // Each found type's direct base must expose a public Instance property returning
                // ISoDictionary, as BaseSoDictionary does; otherwise pi or item is null and the
                // loop throws.
                PropertyInfo pi = dict_type.BaseType?.GetProperty("Instance");
                ISoDictionary item = pi.GetValue(null, null) as ISoDictionary;
                // Calling the method again overwrites entries by kind. If two types share a kind,
                // the type found last wins.
                if (DictionariesContainer.Current.ContainsKey(item.Kind))
                {
                    DictionariesContainer.Current[item.Kind] = item;
                }
                else
                {
                    DictionariesContainer.Current.Add(item.Kind, item);
                }

                item.UpdateInfo();
            }

            TimeSpan ws = DateTime.Now - ts;
            // The elapsed time goes only to debug output, rounded to whole seconds.
            Debug.WriteLine(ws.TotalSeconds.ToString("N0"));
        }

        /// <summary>Получить справочник по типу</summary>
        /// <param name="dk">тип справочника</param>
        /// <returns>справочник с типом эквивалентным dk</returns>
        public static ISoDictionary GetSoDictionary(DictionaryKind dk)
        {
            DateTime ts = DateTime.Now;

            // Reflection runs on every call. The first type whose Kind matches is returned, and
            // null if none matches.
            Type[] dict_types = FindTypes();
            for (int i = 0; i < dict_types.Length; i++)
            {
                PropertyInfo pi = dict_types[i].BaseType?.GetProperty("Instance");
                ISoDictionary item = pi.GetValue(null, null) as ISoDictionary;

                if (dk == item.Kind)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>Все ли файлы словарей существуют</summary>
        /// <returns>True если существуют</returns>
        public static bool IsAllFilesExists()
        {
            // The result reflects FileExists as of the last UpdateInfo. It is true when Current is
            // empty, e.g. before InitDictionaries has run.
            foreach (KeyValuePair<DictionaryKind, ISoDictionary> item in DictionariesContainer.Current)
            {
                if (!item.Value.FileExists)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>Получить типы словарей</summary>
        /// <returns>Типы справочников</returns>
        private static Type[] FindTypes()
        {
            Type sdType = typeof(ISoDictionary);
            // Only assemblies already loaded into the current AppDomain at call time are searched.
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(s => s.GetTypes())
                .Where(p => p.IsClass && !p.IsAbstract && sdType.IsAssignableFrom(p))
                .ToArray();
        }
    }
}
