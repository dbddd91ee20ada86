/*
 * Runs a fixed search for letters of one citizen through the Direct provider and exposes each
 * found row as a dynamic object. The caller puts "Rc.DocDate" and "Author.Citizen" into
 * Source.Params and calls Fill. It then either enumerates the rows with foreach or reads ErrCode
 * and ErrText.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using EdDelo;
using EdExtensions;

namespace IPO_SO_Shared.ResultSets
{
    /// <summary>
    /// Набор результатов поиска документов СЭД (режим Direct), заданный параметрами источника.
    /// </summary>
    internal sealed class ResultSetWrapper : IDisposable
    {
        public ResultSetWrapper(string sourceKind) { }

        public EdResultSet EdResultSet { get; } = new EdResultSet();

        public void Dispose() { }
    }

    /// <summary>
    /// Письма гражданина (Author.Citizen) с даты регистрации (Rc.DocDate "дд/ММ/гггг:NULL" - без конца
    /// периода); строки: Isn, REGNUM, DOCDATE, Contents, Author[0].Citizen.Name.
    /// </summary>
    internal sealed class EdResultSet
    {
        dynamic[] _rows = new dynamic[0];

        public ParamsSource Source { get; } = new ParamsSource();
        public bool Locked { get; set; } = true;
        public int ErrCode { get; private set; }
        public string ErrText { get; private set; }

        public void Fill()
        {
            try
            {
                // Only the text before ':' is parsed, and the escaped slashes stay literal under
                // any culture. A missing key or a different format ends in the catch.
                var from = DateTime.ParseExact(((string)Source.Params["Rc.DocDate"]).Split(':')[0], @"dd\/MM\/yyyy", CultureInfo.InvariantCulture);
                // Task.Run with .Result makes Fill wait for the query without resuming on the
                // caller's context. A current provider that is not a DirectProvider fails the cast
                // and is reported through ErrCode.
                var dt = Task.Run(() => ((DirectProvider)DeloProviderMgr.Current).QueryAsync(
                    "select r.ISN_DOC, r.FREE_NUM, r.DOC_DATE, r.ANNOTAT, c.CITIZEN_SURNAME from DOC_RC r join REF_LETTER l on l.ISN_DOC = r.ISN_DOC "
                    + "join CITIZEN c on c.ISN_CITIZEN = l.ISN_CITIZEN where r.KIND_DOC = @p0 and l.ISN_CITIZEN = @p1 and r.DOC_DATE >= @p2",
                    (int)RcType.Письма_граждан, Source.Params["Author.Citizen"], from)).Result;
                // Member names follow the row shape that callers read through dynamic access, such
                // as Author[0].Citizen.Name.
                _rows = dt.Rows.Cast<DataRow>().Select(r => (dynamic)new
                {
                    Isn = r[0], REGNUM = r[1], DOCDATE = r[2], Contents = r[3], Author = new[] { new { Citizen = new { Name = r[4] } } }
                }).ToArray();
            }
            catch (Exception ex)
            {
                ErrCode = -1;
                ErrText = ex.GetRootMessage();
            }
        }

        public IEnumerator<dynamic> GetEnumerator() => ((IEnumerable<dynamic>)_rows).GetEnumerator();

        internal sealed class ParamsSource
        {
            public Dictionary<string, object> Params { get; } = new Dictionary<string, object>();
        }
    }
}
