using System;
using System.Collections.Generic;
using EdExtensions;
using IPO_SO_Loggers;

namespace IPO_SO_Shared.Enums
{
    /// <summary>
    /// Numeric values are the operation codes shown in the captions, so the prefix "(007)" and the
    /// value 7 must stay in step.
    /// </summary>
    public enum SoOperationKind
    {
        [System.ComponentModel.Description("-")]                                                    none = 0,
        [System.ComponentModel.Description("(007) Зарегистрировать обращение")]                     _007_Зарегистрировать_обращение = 7,
        [System.ComponentModel.Description("(107) Создать обращение со статусом \"Зарегистрировано\"")]             _107_Создать_обращение_со_статусом_Зарегистрировано = 107,
        [System.ComponentModel.Description("(011) Оставить обращение без рассмотрения по существу")]               _011_Оставить_обращение_без_рассмотрения_по_существу = 11,
        [System.ComponentModel.Description("(111) Создать обращение со статусом \"Оставлено без рассмотрения по существу\"")]  _111_Создать_обращение_со_статусом_Оставлено_без_рассмотрения_по_существу = 111,
        [System.ComponentModel.Description("(010) Отозвать обращение")]                             _010_Отозвать_обращение = 10,
        [System.ComponentModel.Description("(013) Завершить процесс рассмотрения обращения")]       _013_Завершить_процесс_рассмотрения_обращения = 13,
        [System.ComponentModel.Description("(016) Перенаправить обращение")]                        _016_Перенаправить_обращение = 16,
        [System.ComponentModel.Description("(017) Перенаправить часть вопросов по обращению")]      _017_Перенаправить_часть_вопросов_по_обращению = 17,
        [System.ComponentModel.Description("(019) Принять обращение к сведению")]                  _019_Принять_обращение_к_сведению = 19,
        [System.ComponentModel.Description("(119) Зарегистрировать обращение и принять его к сведению")]      _119_Зарегистрировать_обращение_и_принять_его_к_сведению = 119,
        [System.ComponentModel.Description("(200) Изменить срок исполнения обращения")]             _200_Изменить_срок_исполнения_обращения = 200,
        [System.ComponentModel.Description("(210) Создать резолюцию")]                              _210_Создать_резолюцию = 210,
        [System.ComponentModel.Description("(300) Редактировать обращение (ФП)")]                   _300_Редактировать_обращение_ФП = 300,
        [System.ComponentModel.Description("(310) Редактировать обращение (РКК)")]                  _310_Редактировать_обращение_РКК = 310,
        [System.ComponentModel.Description("(400) Отправить запрос по обращению")]                  _400_Отправить_запрос_по_обращению = 400,
        [System.ComponentModel.Description("(500) Отправить ответ на запрос")]                      _500_Отправить_ответ_на_запрос = 500,
        [System.ComponentModel.Description("(600) Загрузить архивное обращение")]                   _600_Загрузить_обращение = 600,
    }

    public static class SoOperationKindExtensions
    {
        private static readonly Dictionary<SoOperationKind, string> _descriptions;
        static SoOperationKindExtensions()
        {
            EdEnumExtensions.FillPairs(ref _descriptions);
        }

        /// <summary>
        /// Throws KeyNotFoundException for values not declared in the enum.
        /// </summary>
        public static string GetСaption(this SoOperationKind source) => _descriptions[source];

        /// <summary>
        /// Turns a caption, or just its "(NNN)" prefix, back into a kind; returns null for null,
        /// blank or unmatched text.
        /// </summary>
        public static SoOperationKind? Parse(string source)
        {
            SoOperationKind? result = null;

            var cleaned = source?.Trim();

            if (string.IsNullOrEmpty(cleaned))
            {
                result = null;
            }
            else
            {
                // "-" is matched in full first because its single character cannot be matched by
                // the four-character prefix search below.
                if (cleaned == _descriptions[SoOperationKind.none])
                {
                    result = SoOperationKind.none;
                }
                else
                {
                    // Takes at most the first four characters and drops spaces, e.g. "(210)
                    // Создать резолюцию" gives "(210", which matches only that caption's prefix.
                    var substrCleaned = cleaned.Substring(0, Math.Min(4, cleaned.Length))?.Replace(" ", string.Empty);
                    foreach (var igPair in _descriptions)
                    {
                        // The first caption that starts with the fragment wins; a short input such
                        // as "(" would match whichever entry the dictionary yields first.
                        if (igPair.Value.StartsWith(substrCleaned))
                        {
                            result = igPair.Key;
                            break;
                        }
                    }
                }
            }

            // Only failed conversions are logged, with the original untrimmed input.
            if (result == null)
            {
                Trace__Logger.Instance.Write($"Попытка преобразования к типу:'{source}'");
                Trace__Logger.Instance.Write($"Результат: '{result}'");
            }

            return result;
        }
    }
}
