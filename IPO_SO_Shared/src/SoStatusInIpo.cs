/*
 * Lists the states an appeal can have in IPO, with their display captions and a caption lookup.
 * The numbered states from 10 to 290 and the added ones from 300 to 480 go up in steps of ten, and
 * each caption starts with its code in brackets. Seven named synonyms share values and captions
 * with earlier states, and the eight older states at the end are numbered automatically.
 * SoStatusInIpoExtensions fills a value-to-caption dictionary once through
 * EdEnumExtensions.FillPairs, and GetCaption only reads it.
 */
using EdExtensions;
using System.ComponentModel;
using System.Collections.Generic;

namespace IPO_SO_Shared {
  /// <summary>
  ///  Состояние обращения в ИПО
  /// </summary>
  public enum SoStatusInIpo {

    /// <summary>
    /// -1 and 0 are the only values whose captions carry no bracketed code.
    /// </summary>
    [Description("-")]                                                              _не_применим = -1, //-no-check-
    [Description("Не присвоен")]                                                    _00_не_присвоен = 00, //-no-check-

    /// <summary>
    /// The bracketed number in each caption is the value written with three digits: 10 shows as
    /// (010) and 290 as (290). Adding a state means keeping the value and the prefix equal.
    /// </summary>
    [Description("(010) Подано в СО")]                                              _010_Подано_в_СО = 10,
    [Description("(020) Отозвано в СО")]                                            _020_Отозвано_в_СО = 20,
    [Description("(030) Зарегистрировано в СЭД")]                                   _030_Зарегистрировано_в_СЭД = 30,
    [Description("(040) Зарегистрировано в СО")]                                    _040_Зарегистрировано_в_СО = 40,
    [Description("(050) Зарегистрировано в СО с нарушением сроков")]                _050_Зарегистрировано_в_СО_с_нарушением_сроков = 50,
    [Description("(060) Подготовлено к регистрации в СО")]                          _060_Подготовлено_к_регистрации_в_СО = 60,
    [Description("(070) Оставлено в СО без рассмотрения по существу")]              _070_Оставлено_в_СО_без_рассмотрения_по_существу = 70,
    [Description("(080) Ответ для завершения рассмотрения обращения")]              _080_Ответ_для_завершения_рассмотрения_обращения = 80,
    [Description("(090) Исполнено в СО")]                                           _090_Исполнено_в_СО = 90,
    [Description("(100) Исполнено в СО с нарушением сроков")]                       _100_Исполнено_в_СО_с_нарушением_сроков = 100,
    [Description("(110) Зарегистрировано и Принято к сведению в СО")]               _110_Зарегистрировано_и_Принято_к_сведению_в_СО = 110,
    [Description("(120) Зарегистрировано и Принято к сведению в СЭД")]              _120_Зарегистрировано_и_Принято_к_сведению_в_СЭД = 120,
    [Description("(130) Принято к сведению в СО")]                                  _130_Принято_к_сведению_в_СО = 130,
    [Description("(140) Перенаправлено в другую организацию")]                      _140_Перенаправлено_в_другую_организацию = 140,
    [Description("(150) Перенаправлена часть вопросов в СО")]                       _150_Перенаправлена_часть_вопросов_в_СО = 150,
    [Description("(160) Сопроводительное письмо для перенаправления")]              _160_Сопроводительное_письмо_для_перенаправления = 160,
    [Description("(170) Срок исполнения обращения изменен в СО")]                   _170_Срок_исполнения_обращения_изменен_в_СО = 170,
    [Description("(180) На исполнении в СО")]                                       _180_На_исполнении_в_СО = 180,
    [Description("(190) Создано и зарегистрировано в СО")]                          _190_Создано_и_зарегистрировано_в_СО = 190,
    [Description("(200) Создано и оставлено без рассмотрения по существу")]         _200_Создано_и_оставлено_без_рассмотрения_по_существу = 200,
    [Description("(210) Создано и исполнено")]                                      _210_Создано_и_исполнено = 210,
    [Description("(220) Отозвано в СЭД")]                                           _220_Отозвано_в_СЭД = 220,
    [Description("(230) Отозвано в СО при отзыве другим обращением")]               _230_Отозвано_в_СО_при_отзыве_другим_обращением = 230,
    [Description("(240) На контроле в СО")]                                         _240_На_контроле_СО = 240,
    [Description("(250) Отправлен запрос по обращению")]                            _250_Отправлен_запрос_по_обращению = 250,
    [Description("(260) Отправлен ответ на запрос")]                                _260_Отправлен_ответ_на_запрос = 260,
    [Description("(270) Отредактировано в СО")]                                     _270_Отредактировано_в_СО = 270,
    [Description("(280) Загружена резолюция")]                                      _280_Загружена_резолюция = 280,
    [Description("(290) Загружено в СО")]                                           _290_Загружено_в_СО = 290,
    /// <summary>
    /// Значения, с которыми работают отправка и регистрация. Синонимы уже имеющихся статусов
    /// берут их значение и подпись; остальные - свой код от 300 (код = число в подписи).
    /// </summary>
    [Description("-")]                                                              Null = _не_применим,
    /// <summary>
    /// Each synonym is the same integer as the state it names, so _0_НЕ_РАССМ == _00_не_присвоен is
    /// true and both share one caption; Enum.ToString on such a value may print either name.
    /// </summary>
    [Description("Не присвоен")]                                                    _0_НЕ_РАССМ = _00_не_присвоен,
    [Description("(020) Отозвано в СО")]                                            OtozvanoZayavitelem = _020_Отозвано_в_СО,
    [Description("(030) Зарегистрировано в СЭД")]                                   ZAREGISTR_V_SED_RK = _030_Зарегистрировано_в_СЭД,
    [Description("(040) Зарегистрировано в СО")]                                    Зарегистрировано = _040_Зарегистрировано_в_СО,
    [Description("(090) Исполнено в СО")]                                           Execute = _090_Исполнено_в_СО,
    [Description("(140) Перенаправлено в другую организацию")]                      ПереадресованоВДругуюОрганизацию = _140_Перенаправлено_в_другую_организацию,
    /// <summary>
    /// From here on the values are new, from 300 to 480 in steps of ten, and the caption prefix
    /// again equals the number; for example, InProgress = 300 is shown as "(300) В работе".
    /// </summary>
    [Description("(300) В работе")]                                                 InProgress = 300,
    [Description("(310) Создана РК (РО)")]                                          RubricatorCreatedRO = 310,
    [Description("(320) Создана РК (РА)")]                                          RubricatorCreatedRA = 320,
    [Description("(330) Отказано в СО")]                                            Deny = 330,
    [Description("(340) Аннулировано в СО")]                                        Abolished = 340,
    [Description("(350) Создано в СО")]                                             Created = 350,
    [Description("(360) Отправлено в СО")]                                          Sent = 360,
    [Description("(370) Возвращено из СО")]                                         Return = 370,
    [Description("(380) Актуализируется в СО")]                                     Actualizing = 380,
    [Description("(390) Обновлено в СО")]                                           Update = 390,
    [Description("(400) Отправляется на проверку")]                                 SendingToVerify = 400,
    [Description("(410) Ошибка отправки на проверку")]                              SendingToVerifyError = 410,
    [Description("(420) Направлено на рассмотрение")]                               AppealIsSentForReview = 420,
    [Description("(430) Возвращено на доработку")]                                  ReturnedForRevision = 430,
    [Description("(440) Отправлено на анализ")]                                     SEND_FOR_ANALYSES = 440,
    [Description("(450) Рассматривается в компетентных органах")]                   РассматриваетсяВКомпетентныхОрганах = 450,
    [Description("(460) Дан ответ по существу")]                                    ДанВОтветПоСуществу = 460,
    [Description("(470) Продлено")]                                                 Продлено = 470,
    /// <summary>
    /// New and the states after it have no explicit value and continue from Завершено = 480, so New
    /// is 481 and Absent is 488; changing 480 or inserting a member before New renumbers all eight.
    /// </summary>
    [Description("(480) Завершено")]                                                Завершено = 480,

    // прежние состояния (номера после 480)

    /// <summary>
    /// Новое
    /// </summary>
    [EdEnumDescription(Description = "Новое")]
    New,

    /// <summary>
    /// На исполнении
    /// </summary>
    [EdEnumDescription(Description = "На исполнении")]
    Active,

    /// <summary>
    /// Завершено
    /// </summary>
    [EdEnumDescription(Description = "Завершено")]
    Completed,

    /// <summary>
    /// Зарегистрировано
    /// </summary>
    [EdEnumDescription(Description = "Зарегистрировано")]
    Registered,

    /// <summary>
    /// На рассмотрении
    /// </summary>
    [EdEnumDescription(Description = "На рассмотрении")]
    Reg_state,

    /// <summary>
    /// Продублировано
    /// </summary>
    [EdEnumDescription(Description = "Продублировано")]
    Duplicated,

    /// <summary>
    /// В разработке
    /// </summary>
    [EdEnumDescription(Description = "В разработке")]
    InWork,

    /// <summary>
    /// Не определено
    /// </summary>
    [EdEnumDescription(Description = "Не определено?!")]
    Absent

  }

  /// <summary>
  /// Captions are gathered once, when the class is first used, and are only read after that.
  /// </summary>
  public static class SoStatusInIpoExtensions {
    /// <summary>
    /// Passed by ref to FillPairs, which assigns it; in the shown code it is written only in the
    /// static constructor.
    /// </summary>
    static Dictionary<SoStatusInIpo, string> _descriptions;
    static SoStatusInIpoExtensions() {
      EdEnumExtensions.FillPairs<SoStatusInIpo>(ref _descriptions);
    }
    /// <summary>
    /// A plain dictionary lookup: a value with no entry raises KeyNotFoundException instead of
    /// returning a fallback text.
    /// </summary>
    public static string GetCaption(this SoStatusInIpo source) {
      return _descriptions[source];
    }
  }
}
