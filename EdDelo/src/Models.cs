/*
 * Data holders for registration cards and the reference books around them: files and signatures,
 * flat card details, links, regions, organizations, correspondents, authors, officials, addressees
 * and resolutions with replies. A few members compute values. RcFileInfo builds its signature list
 * from Content, DpRegion converts loosely typed values, and CitizenViewModel splits a full name.
 * Many arrays start empty, so callers can iterate over them without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EdDelo
{
    /// <summary>
    /// Файл РК.
    /// </summary>
    public class RcFileInfo
    {
        /// <summary>
        /// Backing cache for Sigs. It stays null until Sigs is first read or assigned.
        /// </summary>
        RkFileSign[] _sigs;
        public int Isn { get; set; }
        public string Filename { get; set; }
        public string Filetype { get; set; }
        public string Filecomm { get; set; }
        /// <summary>
        /// Подпись файла (base64), если список запрошен с подписями.
        /// </summary>
        public string Content { get; set; }
        public long Size { get; set; }
        /// <summary>
        /// The same text as Filename, with no comment appended.
        /// </summary>
        public string Descript => Filename;
        /// <summary>
        /// With Filename "a.pdf" and Filecomm "scan" this gives "a.pdf (scan)". A null or empty
        /// Filecomm gives just "a.pdf".
        /// </summary>
        public string DescriptFull => string.IsNullOrEmpty(Filecomm) ? Filename : Filename + " (" + Filecomm + ")";
        public RkFileSign[] Sigs
        {
            // On first read, an empty Content gives no signatures. Otherwise it gives one
            // RkFileSign that carries the file's Isn and Content. The result is cached, so later
            // changes to Content are not reflected unless Sigs is set to null, which makes the
            // next read rebuild it.
            get => _sigs ?? (_sigs = string.IsNullOrEmpty(Content) ? new RkFileSign[0] : new[] { new RkFileSign { Isn = Isn, Content = Content } });
            set => _sigs = value;
        }
    }

    /// <summary>
    /// Реквизиты РК одной строкой.
    /// </summary>
    public class DpFlatRc
    {
        public int Isn { get; set; }
        public string RegNumber { get; set; }
        public DateTime RegDate { get; set; }
        public RcType Kind { get; set; }
        public DateTime? PlanDate { get; set; }
        public DateTime? FactDate { get; set; }
        public string Contents { get; set; }
        public string Note { get; set; }
        public bool IsCollective { get; set; }
        public bool IsAnonim { get; set; }
        public string CardRegDue { get; set; }
        /// <summary>
        /// Доп. реквизиты РК (api-имя - значение).
        /// </summary>
        public Dictionary<string, string> AddProps { get; } = new Dictionary<string, string>();
    }

    public class DpRefLink
    {
        public DpFlatRc RcLink { get; set; }
        public LinkCategory BackLinkCategory { get; set; }
        public string BackLinkName { get; set; }
    }

    public class DpRegion
    {
        /// <summary>
        /// Convert accepts numbers, numeric strings and other IConvertible values. Null gives 0 for
        /// ISN and an empty string for the text fields. A non-numeric string for isn throws
        /// FormatException.
        /// </summary>
        public DpRegion(object isn, object due, object classifName, object okato)
        {
            ISN = Convert.ToInt32(isn);
            DUE = Convert.ToString(due);
            ClassifName = Convert.ToString(classifName);
            OKATO = Convert.ToString(okato);
        }
        /// <summary>
        /// The properties are get-only, so a region cannot change after it is constructed.
        /// </summary>
        public int ISN { get; }
        public string DUE { get; }
        public string ClassifName { get; }
        public string OKATO { get; }
    }

    /// <summary>
    /// Организация из справочника "Организации".
    /// </summary>
    public class Organiz_CL
    {
        public int Isn { get; set; }
        public string Name { get; set; }
        public string UNP { get; set; }
        public string Address { get; set; }
        public string Email { get; set; }
        public string Note { get; set; }
        public string PIndex { get; set; }
        public DpRegion Region { get; set; }
        /// <summary>
        /// Starts as an empty array, so code that reads contacts can iterate over it when none were
        /// loaded.
        /// </summary>
        public DpContact[] Representatives { get; set; } = new DpContact[0];
    }

    /// <summary>
    /// Контактное лицо организации.
    /// </summary>
    public class DpContact
    {
        public string Phone { get; set; }
    }

    /// <summary>
    /// Корреспондент РК.
    /// </summary>
    public class DpCorresp
    {
        public Organiz_CL Organiz { get; set; }
        public string SignerFaml { get; set; }
    }

    public class DpStatus
    {
        public string Note { get; set; }
    }

    /// <summary>
    /// Автор (гражданин) РК.
    /// </summary>
    public class DpAuthor
    {
        public int Isn { get; set; }
        public string SignerName { get; set; }
        /// <summary>
        /// Returns SignerName. The two names always hold the same text.
        /// </summary>
        public string SignerFIO => SignerName;
        public string PIndex { get; set; }
        public string Address { get; set; }
        public string Category { get; set; }
        public string UNP { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Note { get; set; }
        public DpRegion Region { get; set; }
        /// <summary>
        /// Empty by default, so an author without statuses still gives an array to iterate over.
        /// </summary>
        public DpStatus[] Statuses { get; set; } = new DpStatus[0];
    }

    public class Rubric_CL
    {
        public int Isn { get; set; }
        public string Due { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Должностное лицо (реквизит "Кому", подразделение).
    /// </summary>
    public class DpWho
    {
        public int Isn { get; set; }
        public string Surname { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string Position { get; set; }
    }

    /// <summary>
    /// Адресат (отправка) РК.
    /// </summary>
    public class RcAddr
    {
        public int IsnRefSend { get; set; }
        public int IsnRefDoc { get; set; }
        /// <summary>
        /// The nullable ISNs mean the contact, delivery or category may be absent. Null is
        /// different from 0 here.
        /// </summary>
        public int? IsnContact { get; set; }
        public string SendPerson { get; set; }
        public int? IsnDelivery { get; set; }
        public string Note { get; set; }
        public int? CategoryIsn { get; set; }
    }

    public class NamedItem
    {
        public string Name { get; set; }
        public string Surname { get; set; }
    }

    public class ReplyFile
    {
        public string Description { get; set; }
        public int SigCount { get; set; }
    }

    public class EdReply
    {
        public DateTime? FactDate { get; set; }
        public NamedItem StationK { get; set; }
        public NamedItem Executor { get; set; }
        public bool Main { get; set; }
        public int OrderExec { get; set; }
        /// <summary>
        /// Files, Replies and Addresses start as empty arrays for the same reason: a reply or
        /// resolution without children stays safe to loop over.
        /// </summary>
        public ReplyFile[] Files { get; set; } = new ReplyFile[0];
    }

    /// <summary>
    /// Поручение (резолюция) РК с отчётами исполнителей.
    /// </summary>
    public class EdResolution
    {
        public int Isn { get; set; }
        public string Note { get; set; }
        public int Weight { get; set; }
        public DateTime? FactDate { get; set; }
        public EdReply[] Replies { get; set; } = new EdReply[0];
    }

    public class OrganizModel
    {
        public string DCode { get; set; }
        public string Name { get; set; }
        public string Inn { get; set; }
        public bool Deleted { get; set; }
    }

    public class NomenclModel
    {
        public int? ISN_LCLASSIF { get; set; }
    }

    public class EdDocGroupModel
    {
        public int Isn { get; set; }
        public string DCode { get; set; }
        public string Name { get; set; }
        public string Pattern { get; set; }
        public bool EDocument { get; set; }
        public RcType RcKind { get; set; }
    }

    public class ReservedNum
    {
        /// <summary>
        /// Holds the pair returned by the reserveNum mutation. Either part may be null when the
        /// server does not send it.
        /// </summary>
        public ReservedNum(int? orderNum, string freeNum)
        {
            aOrderNum = orderNum;
            aFreeNum = freeNum;
        }
        public int? aOrderNum { get; }
        public string aFreeNum { get; }
    }

    public class CitizenAddress
    {
        public DpRegion Region { get; set; }
    }

    /// <summary>
    /// Гражданин из справочника "Граждане"; Ves - вес совпадения при выборе.
    /// </summary>
    public class CitizenViewModel
    {
        public int Isn { get; set; }
        public int Ves { get; set; }
        public string Fio { get; set; }
        public string Note { get; set; }
        public CitizenAddress[] Addresses { get; set; } = new CitizenAddress[0];
        /// <summary>
        /// Splits only on spaces and drops empty parts, so "Ivanov  Ivan Ivanovich" gives three
        /// words. Null Fio gives an empty list. Tabs and other whitespace are not separators.
        /// </summary>
        public List<string> GetFioArr() => (Fio ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
    }

    public class DeloUser
    {
        public string Login { get; set; }
    }

    /// <summary>
    /// Параметры выбора из справочника.
    /// </summary>
    public class ClassifSelectorOptions
    {
        /// <summary>
        /// Property initializers run before the constructor body, so each constructor sets one
        /// member and the other keeps its default. For example, new
        /// ClassifSelectorOptions(SelectKind.X) leaves ItemType as Group.
        /// </summary>
        public ClassifSelectorOptions(ItemTypeKind itemType) { ItemType = itemType; }
        public ClassifSelectorOptions(SelectKind select) { Select = select; }
        public ItemTypeKind ItemType { get; set; } = ItemTypeKind.Group;
        public SelectKind Select { get; set; } = SelectKind.All;
    }

    /// <summary>
    /// Элемент справочника, выбранный пользователем.
    /// </summary>
    public class ClassifItem
    {
        public int Isn { get; set; }
        public string DCode { get; set; }
        public string Name { get; set; }
        public string UNP { get; set; }
        /// <summary>
        /// Vocabularies fills only Name here, taken from the backLink text. The other fields stay
        /// default.
        /// </summary>
        public ClassifItem BackLink { get; set; }
        public bool IsNode { get; set; }
        /// <summary>
        /// ListBox shows items by ToString, so this is the text the user sees in ClassifPicker.
        /// </summary>
        public override string ToString() => Name;
    }
}
