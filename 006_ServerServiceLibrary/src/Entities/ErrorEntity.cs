/*
 * Holds one error record for table storage: an exception text plus eight string and eight
 * byte-array parameter slots that callers fill as needed.
 */
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class ErrorEntity : TableEntity
    {
        const int MAX_LENGTH = 32767;

        /// <summary>
        /// Leaves PartitionKey and RowKey unset, so the caller must assign both before the record
        /// is stored.
        /// </summary>
        public ErrorEntity() : base()
        { }

        public string ExceptionBody { get; set; }

        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public string Param4 { get; set; }
        public string Param5 { get; set; }
        public string Param6 { get; set; }
        public string Param7 { get; set; }
        public string Param8 { get; set; }

        public byte[] BytesParam1 { get; set; }
        public byte[] BytesParam2 { get; set; }
        public byte[] BytesParam3 { get; set; }
        public byte[] BytesParam4 { get; set; }
        public byte[] BytesParam5 { get; set; }
        public byte[] BytesParam6 { get; set; }
        public byte[] BytesParam7 { get; set; }
        public byte[] BytesParam8 { get; set; }
    }
}
