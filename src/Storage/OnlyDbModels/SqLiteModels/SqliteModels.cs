using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LantaVia.Storage.OnlyDbModels.SqLiteModels
{
    [Table("DownloadedFileTable")]
    public class DownloadedFileTable
    {
        /// <summary>
        /// fileId alone is the key, so a given file id can be recorded only once, whatever its
        /// userId.
        /// </summary>
        [Key]
        [Column("fileId")]
        public string fileId { get; set; } = string.Empty;
        [Column("userId")]
        public string userId { get; set; } = string.Empty;
    }
    public class TableInfo
    {
        public int cid { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public bool notnull { get; set; }
        public string dflt_value { get; set; }
        public bool pk { get; set; }
    }

}
