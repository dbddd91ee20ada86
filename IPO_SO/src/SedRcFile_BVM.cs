using System.IO;
using EdDelo;
using EdExtensions;
using IPO_SO_Shared;

namespace IPO_SO
{
    /// <summary>
    /// Файл РК СЭД в списке отправки. Файл текста отчёта для организаций на контроле уходит в СО текстом
    /// отчёта, поэтому сам к отправке не отмечается.
    /// </summary>
    internal class SedRcFile_BVM : BaseSoViewModel
    {
        public SedRcFile_BVM(OutRcViewModel owner)
        {
            RcIsn = owner?.Isn ?? 0;
        }

        public SedRcFile_BVM(OutRcViewModel owner, RcFileInfo file) : this(owner)
        {
            FileIsn = file.Isn;
            Filename = file.Filename;
            // В Кб: проверка перед отправкой сравнивает с 15360 (15 Мб)
            Size = file.Size / 1024;
            Sigs = file.Sigs;
            GotEds = Sigs.Length > 0;
            _MarkToSend = !IsReportTextFile;
        }

        public int RcIsn { get; set; }
        public int FileIsn { get; set; }
        public string Filename { get; set; }
        public string FileExtension => Path.GetExtension(Filename);
        public long Size { get; set; }
        public RkFileSign[] Sigs { get; set; } = new RkFileSign[0];
        public bool GotEds { get; set; }

        public bool IsReportTextFile => Filename.EqualsIgnoreCase(Statiko.RTFV1) || Filename.EqualsIgnoreCase(Statiko.RTFV2);
        public bool IsAplConsTextFile => Filename.EqualsIgnoreCase(Statiko.APL_CONS_FILENAME);

        private bool _MarkToSend;
        public bool MarkToSend
        {
            get => _MarkToSend;
            set => SetPropertyCustom(ref _MarkToSend, value);
        }
    }
}
