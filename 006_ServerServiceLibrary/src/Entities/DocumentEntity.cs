/*
 * Stores a Document's content as a table row, keyed by user ID as partition and document ID string
 * as row. The two factories differ only in the private hasJustBeenCreated flag, which WriteEntity
 * reads when the row is serialized. A created document gets TimeCreated stamped with the current
 * UTC time, while an updated one leaves TimeCreated out of the written columns. TimeLastModified
 * is stamped on every write. ConvertToDocument maps a stored row back to a Document.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class DocumentEntity : TableEntity
    {
        /// <summary>
        /// Backing fields for the TimeCreated and TimeLastModified properties below.
        /// </summary>
        public DateTime _timeCreated;
        public DateTime _timeLastModified;

        // Should never let the program set this to false
        private bool hasJustBeenCreated = false;

        public DocumentEntity()
        {
           
        }

        /// <summary>
        /// Private, so rows are built only through the two factories, which decide
        /// hasJustBeenCreated.
        /// </summary>
        private DocumentEntity(string partitionKey, string rowKey, string content) : base(partitionKey, rowKey)
        {
            Content = content;
        }
        public string Content { get; set; }

        public DocumentType Type { get; set; }

        /// <summary>
        /// Sets the flag so that writing this entity stamps TimeCreated.
        /// </summary>
        public static DocumentEntity CreateNewDocument(Document document, string userId, DocumentId documentId)
        {
            // RowKey is given by documentId.ToString()
            return new DocumentEntity(userId, documentId.ToString(), document.Content) { hasJustBeenCreated = true};
        }

        /// <summary>
        /// The flag stays false, so writes of this entity leave TimeCreated out.
        /// </summary>
        public static DocumentEntity UpdateDocument(Document document, string userId, DocumentId documentId)
        {
            // RowKey is given by documentId.ToString()
            return new DocumentEntity(userId, documentId.ToString(), document.Content);
        }

        public DateTime TimeCreated {
            get
            {
                // An unread or unset date reads as StaticHelpers.VeryOldDate instead of
                // DateTime.MinValue.
                if (_timeCreated == DateTime.MinValue) { _timeCreated = StaticHelpers.VeryOldDate; }
                return _timeCreated;
            }
            set
            {
                _timeCreated = value;
            }
        }
        public DateTime TimeLastModified {
            get
            {
                if (_timeLastModified == DateTime.MinValue) { _timeLastModified = StaticHelpers.VeryOldDate; }
                return _timeLastModified;
            }
            set
            {
                _timeLastModified = value;
            }
        }

        /// <summary>
        /// Whatever values the TimeCreated and TimeLastModified properties hold are ignored when
        /// writing; this method decides both columns.
        /// </summary>
        public override IDictionary<string, EntityProperty> WriteEntity(OperationContext operationContext)
        {
            var dictionary = base.WriteEntity(operationContext);

            // when document is being created we set TimeCreated to now (in UTC); else we remove this field from the dictionary
            if (hasJustBeenCreated)
            {
                // The flag is never reset, so writing the same created instance again restamps
                // TimeCreated.
                dictionary["TimeCreated"] = new EntityProperty(DateTime.UtcNow);
            }
            else
            {
                dictionary.Remove("TimeCreated");
            }

            // always set TimeLastModified to now (UTC)
            dictionary["TimeLastModified"] = new EntityProperty(DateTime.UtcNow);

            return dictionary;
        }

        /// <summary>
        /// Dates pass through the getters, so a row without them yields VeryOldDate.
        /// </summary>
        public Document ConvertToDocument()
        {
            return new Document
            {
                Type = Type,
                Content = Content,
                TimeCreated = TimeCreated,
                TimeLastModified = TimeLastModified
            };
        }
    }
}
