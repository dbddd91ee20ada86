using System;

using IPO_SO_Shared;

using VeldeLin;

using EdExtensions;

namespace IPO_SO
{
    /// <summary>
    /// View-model row for one dictionary in the update list; every setter goes through
    /// SetPropertyCustom so the bound grid sees each change.
    /// </summary>
    internal sealed class DictionaryVM : BaseSoViewModel
    {
        public DictionaryKind Kind { get => _Kind; set { SetPropertyCustom(ref _Kind, value); } }
        DictionaryKind _Kind;

        public DictionaryStatusKind Status { get => _Status; set { SetPropertyCustom(ref _Status, value); } }
        DictionaryStatusKind _Status;

        /// <summary>Нужна для связки с биндингом</summary>
        public string StatusStr { get => _StatusStr; set { SetPropertyCustom(ref _StatusStr, value); } }
        /// <summary>
        /// Not set on success, so after a successful update it keeps whatever text it held before;
        /// only the failure handlers refresh it from Status.
        /// </summary>
        string _StatusStr;

        /// <summary>Чекнуто - значит словарь нужно скачать. Нужна для связки с ячейкой галки</summary>
        public bool Checked { get => _Checked; set { SetPropertyCustom(ref _Checked, value); } }
        bool _Checked;

        /// <summary>Какое имя отображается вместо FileName</summary>
        public string Caption { get => _Caption; set { SetPropertyCustom(ref _Caption, value); } }
        string _Caption;

        /// <summary>Имя файла словаря</summary>
        public string Name { get => _Name; set { SetPropertyCustom(ref _Name, value); } }
        string _Name;

        /// <summary>Размер файла словаря</summary>
        public long Size { get => _Size; set { SetPropertyCustom(ref _Size, value); } }
        /// <summary>
        /// Holds kilobytes, not bytes: the updater stores (length + 1000) / 1024.
        /// </summary>
        long _Size;

        /// <summary>Дата обновления файла словаря</summary>
        public DateTime? Updated { get => _Updated; set { SetPropertyCustom(ref _Updated, value); } }
        DateTime? _Updated;
    }
}
