using System;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// One file of a document version, stored inline. The loadable one is opened in the CAD
    /// document; the others are written beside it.
    /// </summary>
    [Table("DocumentBinaries")]
    public class DocumentBinary
    {
        /// <summary>
        /// ID
        /// </summary>
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }

        /// <summary>
        /// File name in the temp folder of the document version
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Content of the file
        /// </summary>
        public byte[] Binary { get; set; }

        /// <summary>
        /// Whether this file is the one loaded into the CAD document
        /// </summary>
        public bool IsLoadable { get; set; }

        /// <summary>
        /// ID of document version
        /// </summary>
        public Guid DocumentVersionId { get; set; }

        /// <summary>
        /// Document version
        /// </summary>
        [JsonIgnore]
        public DocumentVersion DocumentVersion { get; set; }
    }
}
