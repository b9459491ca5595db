/*
 * Log row for a giveback, stored with the user ID as partition and a row key made of a fixed
 * prefix plus the message ID. One message therefore maps to one row, and all giveback rows share a
 * row-key prefix. The detailed constructor serializes a LogData XML element into Content.
 * ConvertToGiveback parses it back, taking the distributor ID from the partition key and the
 * creation date from the storage Timestamp.
 */
using Evvanor.VR.Entities.Entities.Trade;
using System;
using System.Xml.Linq;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class GivebackLogEntity : LogEntity
    { 
        public GivebackLogEntity()
        {
        }

        public GivebackLogEntity(string partitionKey, string rowKey, string content) : base(partitionKey, rowKey, content)
        {
        }

        /// <summary>
        /// Calls no keyed base constructor; keys and Content are assigned at the end instead.
        /// </summary>
        public GivebackLogEntity(string userID, string adminID, string messageId, DateTime date, XElement xModulesToReturnParsed, XElement xUserInventoryState)
        {
            var logData = new XElement("LogData");

            // The date is kept only inside the XML; ConvertToGiveback uses the storage Timestamp,
            // not this attribute.
            logData.SetAttributeValue("TimeStamp", date);
            logData.SetAttributeValue("MessageId", messageId);
            logData.SetAttributeValue("AdminId", adminID);
            logData.Add(xModulesToReturnParsed); //ModulesBeingReturned serving as information about what was in the log at the time of return. (i.e. what was used prior to return)
            logData.Add(xUserInventoryState);  //UserInventoryState serving as information about how the inventory looks after the transaction.


            PartitionKey = userID;
            // For example, messageId "42" gives the row key
            // "log_processed_returnDeletedModules_42".
            RowKey = $"{GetRowKeyPrefix()}{messageId}";
            Content = logData.ToString();
        }



        public static string GetRowKeyPrefix() => "log_processed_returnDeletedModules_";

        public Giveback ConvertToGiveback()
        {
            if (Content == null) { throw new ArgumentNullException(); }

            var xContent = XElement.Parse(Content);
            // A null Content and a LogData with no ModulesToReturn child both throw
            // ArgumentNullException; a missing AdminId attribute yields a null AdminId.
            if (xContent.Element("ModulesToReturn") == null) { throw new ArgumentNullException(); }
            return new Giveback
            {
                DistributorId = PartitionKey,
                CreationDate = Timestamp.DateTime,
                AdminId = xContent.Attribute("AdminId")?.Value,
                xModulesToReturn = xContent.Element("ModulesToReturn")
            };
        }
    }
}
