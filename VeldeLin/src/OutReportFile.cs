namespace VeldeLin
{
    using System;
    using System.IO;

    /// <summary>Файл отчета, которые шлется на сервер</summary>
    public sealed class OutReportFile
    {
        /// <summary>Конструктор файла отчета к запросу</summary>
        /// <param name="rcIsn">код записи</param>
        /// <param name="isn">ид организации к которой идет запрос</param>
        /// <param name="name">имя файла</param>
        /// <param name="ext">расширения файла</param>
        /// <param name="pathToFile">путь к файлу отчета</param>
        /// <param name="size">размер файла</param>
        public OutReportFile(int rcIsn, int isn, string name, string ext, string pathToFile, long size)
        {
            // The constructor does not range-check rcIsn and isn, so the non-negative and positive
            // rules stated below are up to the caller.
            this.RcIsn = rcIsn;
            this.Isn = isn;
            this.FileName = name;
            this.FileExtension = ext;
            // The whole file is read into memory at construction and throws if the path is
            // missing. Base64 turns every 3 bytes into 4 characters, so a 22,500,000-byte file
            // already reaches the stated 30,000,000-character limit.
            this.FileContent = Convert.ToBase64String(File.ReadAllBytes(pathToFile));
            // Size comes from the caller and is not measured from the bytes read, so the two can
            // disagree.
            this.Size = size;
        }

        /// <summary>Код записи является уникальным для всех заметок таблицы и не может быть отрицательным числом</summary>
        public int RcIsn
        {
            get;
            internal set;
        }

        /// <summary>ID организации. Является целым положительным числом</summary>
        public int Isn
        {
            get;
            internal set;
        }

        /// <summary>Имя файла. Является текстовой строкой, длиной не более 200 символов</summary>
        public string FileName
        {
            get;
            internal set;
        }

        /// <summary>Расширение файла. Является текстовой строкой, длиной не более 10 символов</summary>
        public string FileExtension
        {
            get;
            internal set;
        }

        /// <summary>Содержимое файла в формате BASE64. Является текстовой строкой, длиной не более 30 000 000 символов</summary>
        public string FileContent
        {
            get;
            internal set;
        }

        /// <summary>подпись файла в формате BASE64. Является текстовой строкой, длиной не более 30 000 000 символов</summary>
        public string FileSignature { get; set; }

        /// <summary>Размер файла. Всегда больше 0</summary>
        public long Size { get; set; }
    }
}
