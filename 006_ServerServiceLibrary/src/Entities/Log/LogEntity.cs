/*
 * Generic table-storage log row with caller-chosen keys and one Content string, whose format
 * subclasses such as GivebackLogEntity define.
 */
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class LogEntity : TableEntity
    {

        public LogEntity()
        {
        }


        public LogEntity(string partitionKey, string rowKey, string content) : base(partitionKey, rowKey)
        {
            Content = content;
        }

        public string Content { get; set; }


    }
}
