/*
 * Holds view models for an incoming appeal as listed among incoming documents, and for its files.
 * Most members are plain settable properties filled from outside. Only Viewed, SelectedFile and
 * AddedToRc are set through the base class's SetPropertyCustom. The four lists are created once
 * and have no setter, so callers fill or clear them rather than replace them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using VeldeLin;

namespace IPO_SO
{
    /// <summary>
    /// Входящее обращение (запрос, ответ на запрос) в списках ВХОДЯЩИХ: запись IN_APPEALS со статусами,
    /// заявителями, сопроводительными письмами и файлами.
    /// </summary>
    internal sealed class InAppealVM : BaseViewModel, IUserRequestContainer
    {
        /// <summary>
        /// Only the id goes to BaseViewModel; every other property is assigned after construction.
        /// </summary>
        public InAppealVM(int id) : base(id) { }

        public string IdentificationNumber { get; set; }
        public DateTime InDate { get; set; }
        /// <summary>Дата загрузки в ИПО_СО</summary>
        public DateTime DATE_IN { get; set; }
        public AppealSenderCategoryKind SenderCategory { get; set; }
        public string SenderName { get; set; }
        public int UserRequestId { get; set; }
        public string Content { get; set; }
        public ReAppealTypes_ITEM AppealType { get; set; }
        public ReAppealViewTypes_ITEM AppealKind { get; set; }
        public SoStatusCode StatusSo { get; set; }
        public SoStatusInIpo StatusIpo { get; set; }
        public bool IsRepeat { get; set; }
        public int? Isn { get; set; }
        public string SedRegNum { get; set; }
        public DateTime? SedRegDat { get; set; }
        public bool NonReg { get; set; }
        /// <summary>Тема.подтема</summary>
        public string EKOG { get; set; }
        public bool RE_APPEAL_INDEX { get; set; }
        public string RE_REASON_TYPES { get; set; }
        public bool Identical_ReAppealIndex { get; set; }
        public int IsControl { get; set; }
        public InEntityKind EntityKind { get; set; }
        public Guid? ZaprosID { get; set; }
        public Guid? OtvetID { get; set; }
        public bool RequestLinkedAppealDownloaded { get; set; }
        public AppealVisibilityKind AVK { get; set; }
        public BaseUserModel User { get; set; }
        public bool IsSopr { get; set; }

        bool _Viewed;
        public bool Viewed { get => _Viewed; set => SetPropertyCustom(ref _Viewed, value); }

        /// <summary>
        /// Nothing here checks that the selected file is one of Files.
        /// </summary>
        InAppealFileVM _SelectedFile;
        public InAppealFileVM SelectedFile { get => _SelectedFile; set => SetPropertyCustom(ref _SelectedFile, value); }

        /// <summary>
        /// Two independent lists: nothing in this class copies applicants from SourceApplicants
        /// into FilteredApplicants, so whoever filters must fill the second list.
        /// </summary>
        public List<InAppealApplicantVM> SourceApplicants { get; } = new List<InAppealApplicantVM>();
        public List<InAppealApplicantVM> FilteredApplicants { get; } = new List<InAppealApplicantVM>();
        public List<InAppealTransmittalLetterVM> TransmittalLetters { get; } = new List<InAppealTransmittalLetterVM>();
        public List<InAppealFileVM> Files { get; } = new List<InAppealFileVM>();
    }

    /// <summary>
    /// Файл входящего обращения (или его сопроводительного письма), хранимый в БД ИПО_СО.
    /// </summary>
    internal sealed class InAppealFileVM : BaseViewModel, IFileViewModel
    {
        /// <summary>
        /// Kind is fixed at construction and has no setter, unlike the other file properties.
        /// </summary>
        public InAppealFileVM(int id, int kind) : base(id) { Kind = kind; }

        public int Kind { get; }
        public string Name { get; set; }
        /// <summary>Размер: до 1024 - в байтах, больше - в КБ</summary>
        public long Length { get; set; }
        public string Signer { get; set; }
        public string EdsStatus { get; set; }
        public ImageSource AssociatedIcon { get; set; }

        bool _AddedToRc;
        /// <summary>Файл добавлен в РК при регистрации</summary>
        public bool AddedToRc { get => _AddedToRc; set => SetPropertyCustom(ref _AddedToRc, value); }

        /// <summary>
        /// Returning Name lets a list that shows the object without a template display the file
        /// name.
        /// </summary>
        public override string ToString() => Name;
    }
}
