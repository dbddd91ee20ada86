/*
 * Plain data holders used by the document logic. They carry the number, date and due text of a
 * newly added card, the fields of an address entry, and the result of filling a document group
 * together with its Whos values. An exception type for verification failures is also defined here.
 */
using System;
using System.Linq;
using EdDelo;
using EdWpfPack;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using VeldeLin;

namespace IPO_SO
{
    /// <summary>
    /// Инфа о только что добавленном документе
    /// </summary>
    public class AddedRc
    {
        public AddedRc(int isn, string num, DateTime dat, string cardDue)
        {
            Isn = isn;
            NUM = num;
            DAT = dat;
            CardDue = cardDue;
        }
        public int Isn { get;}
        public string NUM { get;}
        public DateTime DAT { get;}
        public string CardDue { get;}
    }

    internal sealed class AddresToUnload
    {
        public string Name { get; set; }
        public int Isn { get; set; }
        public int ParentIsn { get; set; }
        public bool IsNode { get; set; }
        public int Weight { get; set; }
        public string Code { get; set; }
        public string Notes { get; set; }
        public string CodOkato { get; set; }
    }

    /// <summary>
    /// Результат заполнения групп документов
    /// </summary>
    internal sealed class FillGroupAndCardResult
    {
        public readonly EdDocGroupModel DocGroup;
        public readonly string CardDue;
        public readonly string Whos;
        public readonly string[] WhosArr;

        internal FillGroupAndCardResult(EdDocGroupModel docGroup, string cardDue, string[] whos)
        {
            DocGroup = docGroup;
            CardDue = cardDue;
            // Null input is normalised to an empty string and an empty array, so readers never get
            // null. Otherwise the same array is kept, and Whos joins it with '|', so {"a","b"}
            // gives "a|b".
            if (whos != null)
            {
                Whos = whos.Any() ? string.Join("|", whos) : string.Empty;
                WhosArr = whos;
            }
            else
            {
                Whos = string.Empty;
                WhosArr = new string[] { };
            }
        }
    }

    internal sealed class OutVerifyErrorException : Exception
    {
        /// <summary>
        /// Carries only a message and no inner exception.
        /// </summary>
        internal OutVerifyErrorException(string message) : base(message) { }
    }
}
