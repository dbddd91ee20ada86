/*
 * Read-only view model of an outgoing appeal row, built in one step from the database entity, its
 * creator and its addressee captions. Files and addressees are projected into list items at
 * construction; only SelectedFile changes afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IPO_SO_Persistent;
using IPO_SO_Shared;

namespace IPO_SO
{
    /// <summary>
    /// Отправленная в СО РК (строка OUT_APPEALS) с её файлами и адресатами.
    /// </summary>
    internal sealed class OutAppealVM : BaseSoViewModel
    {
        public OutAppealVM(DB_OutAppeal a, DB_IpoUser user, IEnumerable<string> addresses)
        {
            Id = a.Id;
            Isn = a.SedIsn;
            IdentificationNumber = a.IdentificationNumber;
            SedRegNum = a.SedRegNumber;
            SedRegDate = a.SedRegDate;
            SoOperation = a.SoOperation;
            IsError = a.IsError;
            SentDate = a.SentDate;
            SentDetails = a.SentDetails;
            Content = a.APPEAL_CONTENT;
            // A row with no linked request gets request id 0.
            UserRequestId = a.UserRequest?.Id ?? 0;
            User = new BaseUserModel(a.CREATE_WHO, user);
            // The signature flag is set when the file row has a non-empty Signer.
            Files = a.Files.Select(f => new IpoRcFile_BVM(f.Id, null) { RcIsn = f.RcIsn, FileIsn = f.FileIsn, Filename = f.Name, Size = f.Size, GotEds = !string.IsNullOrEmpty(f.Signer) }).ToList();
            // Each addressee entry repeats appeal-level values: the send date (or the creation
            // date when there is none), the request's response code and the send details, since
            // these come from the appeal row, not from the addressee.
            Addresses = addresses.Select(x => new OutRcAddresseSentVM { AddresseName = x, DateSent = a.SentDate ?? a.CREATE_DATE, ResponseCode = a.UserRequest?.ResponseCode, Response = a.SentDetails }).ToList();
        }

        public int Id { get; }
        public int Isn { get; }
        public string IdentificationNumber { get; }
        public string SedRegNum { get; }
        public DateTime SedRegDate { get; }
        public SoOperationKind SoOperation { get; }
        /// <summary>
        /// The caption is computed from SoOperation on each read.
        /// </summary>
        public string SoOperationCaption => SoOperation.GetCaption();
        public bool IsError { get; }
        public DateTime? SentDate { get; }
        public string SentDetails { get; }
        public string Content { get; }
        public int UserRequestId { get; }
        public BaseUserModel User { get; }
        public List<IpoRcFile_BVM> Files { get; }
        public List<OutRcAddresseSentVM> Addresses { get; }
        /// <summary>
        /// Сопроводительные документы РК в БД программы не хранятся: окно сопроводительных писем отправленной РК пусто.
        /// </summary>
        public OutRcCoverDoc[] CoverDocs { get; } = new OutRcCoverDoc[0];

        private IpoRcFile_BVM _SelectedFile;
        public IpoRcFile_BVM SelectedFile
        {
            get => _SelectedFile;
            set => SetPropertyCustom(ref _SelectedFile, value);
        }
    }
}
