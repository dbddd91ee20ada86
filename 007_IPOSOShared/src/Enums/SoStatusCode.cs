using System;
using System.Collections.Generic;
using EdExtensions;
using IPO_SO_Loggers;

namespace IPO_SO_Shared.Enums
{
    /// <summary>
    /// Values are the service status codes; -1 marks a status that does not apply.
    /// </summary>
    public enum SoStatusCode
    {
        [System.ComponentModel.Description("-")]                                                _не_применим = -1,
        [System.ComponentModel.Description("Не присвоен")]                                      _00_не_присвоен = 00,
        [System.ComponentModel.Description("Удовлетворено")]                                    _01_Удовлетворено = 01,
        [System.ComponentModel.Description("Разъяснено")]                                       _02_Разъяснено = 02,
        [System.ComponentModel.Description("Отказано в удовлетворении")]                        _03_Отказано_в_удовлетворении = 03,
        [System.ComponentModel.Description("Оставлено без рассмотрения")]                       _04_Оставлено_без_рассмотрения = 04,
        [System.ComponentModel.Description("Перенаправлено")]                                   _05_Перенаправлено = 05,
        [System.ComponentModel.Description("Находятся на рассмотрении")]                        _06_Находятся_на_рассмотрении = 06,
        [System.ComponentModel.Description("Зарегистрировано")]                                 _07_Зарегистрировано = 07,
        [System.ComponentModel.Description("Зарегистрировано (с нарушением сроков)")]           _08_Зарегистрировано_с_нарушением_сроков = 08,
        [System.ComponentModel.Description("Подано")]                                           _09_Подано = 09,
        [System.ComponentModel.Description("Отозвано заявителем")]                              _10_Отозвано_заявителем = 10,
        [System.ComponentModel.Description("Оставлено без рассмотрения по существу")]           _11_Оставлено_без_рассмотрения_по_существу = 11,
        [System.ComponentModel.Description("На исполнении")]                                    _12_На_исполнении = 12,
        [System.ComponentModel.Description("Исполнено")]                                        _13_Исполнено = 13,
        [System.ComponentModel.Description("Исполнено с нарушением срока")]                     _14_Исполнено_с_нарушением_срока = 14,
        [System.ComponentModel.Description("Просрочено")]                                       _15_Просрочено = 15,
        [System.ComponentModel.Description("Перенаправлено в другую организацию")]              _16_Перенаправлено_в_другую_организацию = 16,
        [System.ComponentModel.Description("Перенаправлено в другую организацию частично")]     _17_Перенаправлено_в_другую_организацию_частично = 17,
        [System.ComponentModel.Description("Перенаправлено в нижестоящую организацию")]         _18_Перенаправлено_в_нижестоящую_организацию = 18,
        [System.ComponentModel.Description("Принято к сведению")]                               _19_Принято_к_сведению = 19,
        [System.ComponentModel.Description("На контроле")]                                      _20_На_контроле = 20,
    }

    public static class SoStatusCodeExtensions
    {
        /// <summary>
        /// Built eagerly from every declared value, so GetСaption works for all defined members.
        /// </summary>
        private static readonly Dictionary<SoStatusCode, string> _cache = new Dictionary<SoStatusCode, string>();

        static SoStatusCodeExtensions()
        {
            var items = Enum.GetValues(typeof(SoStatusCode));
            // Dictionary.Add throws if two members share a value, so every code in the enum must
            // be distinct.
            foreach (SoStatusCode item in items)
                _cache.Add(item, item.GetDescription());
        }

        /// <summary>
        /// Throws KeyNotFoundException for undeclared values.
        /// </summary>
        public static string GetСaption(this SoStatusCode source) => _cache[source];

        /// <summary>
        /// Matches a full caption ignoring case and returns null if nothing matches; both the input
        /// and the result are always logged.
        /// </summary>
        public static SoStatusCode? Parse(string source)
        {
            Trace__Logger.Instance.Write($"Попытка преобразования к типу:'{source}'");
            SoStatusCode? result = null;

            var cleaned = source?.Trim();

            // Null, empty or whitespace-only input returns null without searching.
            if (string.IsNullOrEmpty(cleaned))
            {
                result = null;
            }
            else
            {
                foreach (var igPair in _cache)
                {
                    // Compares against the untrimmed source, so surrounding spaces make the match
                    // fail even though the cleaned value was non-empty.
                    if (igPair.Value.EqualsIgnoreCase(source))
                    {
                        result = igPair.Key;
                        break;
                    }
                }
            }
            Trace__Logger.Instance.Write($"Результат: '{result}'");
            return result;
        }
    }
}
