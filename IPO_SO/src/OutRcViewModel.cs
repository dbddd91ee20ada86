using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using EdDelo;
using IPO_SO_Shared;

namespace IPO_SO
{
    /// <summary>
    /// РК СЭД, отмеченная к отправке в СО доп. реквизитом "sooperation": её файлы, адресаты,
    /// сопроводительные документы, тексты уведомлений и ход отправки.
    /// </summary>
    internal sealed class OutRcViewModel : BaseSoViewModel
    {
        public int Isn { get; set; }
        public string Number { get; set; }
        public DateTime DocDat { get; set; }
        public RcType RcKind { get; set; }
        public DateTime? PlanDate { get; set; }
        public string Annotat { get; set; }
        public string Note { get; set; }
        public bool IsAnonim { get; set; }
        /// <summary>
        /// 1 - обращение на контроле в СО у других организаций (отметка в примечании при регистрации)
        /// </summary>
        public int IsControl { get; set; }
        public string AppealIdNumber { get; set; }
        public SoOperationKind SoOperation { get; set; }
        public string SoOperationCaption => SoOperation.GetCaption();
        public string SenderName { get; set; }
        public string ReportTxtToSend { get; set; }
        public string ReportSigToSend { get; set; }
        public string ShortCaption => $"РК №{Number} от {DocDat.ToShortDateString()}";

        public List<SedRcFile_BVM> Files { get; } = new List<SedRcFile_BVM>();
        public List<OutRcAddresse> Addresses { get; } = new List<OutRcAddresse>();
        public List<OutRcCoverDoc> CoverDocs { get; } = new List<OutRcCoverDoc>();
        public ObservableCollection<NotifyTextVM> NotifiesTexts { get; } = new ObservableCollection<NotifyTextVM>();

        private bool _IsSelected;
        public bool IsSelected
        {
            get => _IsSelected;
            set => SetPropertyCustom(ref _IsSelected, value);
        }

        private SedRcFile_BVM _SelectedFile;
        public SedRcFile_BVM SelectedFile
        {
            get => _SelectedFile;
            set => SetPropertyCustom(ref _SelectedFile, value);
        }

        private NotifyTextVM _SelectedNotifyText;
        public NotifyTextVM SelectedNotifyText
        {
            get => _SelectedNotifyText;
            set => SetPropertyCustom(ref _SelectedNotifyText, value);
        }

        private string _VerifyErrors;
        public string VerifyErrors
        {
            get => _VerifyErrors;
            set => SetPropertyCustom(ref _VerifyErrors, value);
        }

        private bool _ReadyToSent;
        public bool ReadyToSent
        {
            get => _ReadyToSent;
            set => SetPropertyCustom(ref _ReadyToSent, value);
        }

        /// <summary>
        /// Пока ProgressLocked, ход отправки не меняется (общая ошибка остаётся видна до новой отправки).
        /// </summary>
        private SendProgressKind _SentProgress = SendProgressKind.Подготовка_к_отправке;
        public SendProgressKind SentProgress
        {
            get => _SentProgress;
            set { if (!ProgressLocked) SetPropertyCustom(ref _SentProgress, value); }
        }

        public bool ProgressLocked { get; set; }

        public Task SetStatusInIpo(SoStatusInIpo status) => ArHelper.SetValueAsync(Isn, Number, DocDat, "soappealstatusipo", status);

        /// <summary>
        /// Снимает операцию с РК в СЭД (РК уходит из списка "Для отправки"); SoOperation остаётся - это выполненная операция.
        /// </summary>
        public Task DropSoOperationAsync() => ArHelper.EditArAsync(Isn, Number, DocDat, "sooperation", string.Empty);
    }
}
