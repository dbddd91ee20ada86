/*
 * Entity Framework maps to OUT_FILES the details of each RC file sent with an outgoing document:
 * RC and file ids, name, size, signer and kind.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace IPO_SO_Persistent
{
    /// <summary>
    /// Файл РК, отправленный в СО с исходящим документом
    /// </summary>
    [Table("OUT_FILES")]
    public class DB_OutFile : TrackedPersistent
    {
        /// <summary>
        /// Entity Framework creates entities through a parameterless constructor when it reads
        /// rows, and declaring the six-argument constructor below would otherwise remove the
        /// implicit one.
        /// </summary>
        public DB_OutFile()
        { }

        /// <summary>
        /// Copies the six arguments into the columns; CREATE_DATE and CREATE_WHO are already set by
        /// the TrackedPersistent constructor, which runs first.
        /// </summary>
        public DB_OutFile(int rcIsn, int fileIsn, string name, long size, string signer, int kind)
        {
            RcIsn = rcIsn;
            FileIsn = fileIsn;
            Name = name;
            Size = size;
            Signer = signer;
            Kind = kind;
        }

        public int RcIsn { get; set; }
        public int FileIsn { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public string Signer { get; set; }
        public int Kind { get; set; }
    }
}
