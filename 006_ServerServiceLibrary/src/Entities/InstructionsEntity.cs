/*
 * Stores an admin's instruction text under a row key built from a zero-padded numeric id, and
 * recovers that id from the key.
 */
using System;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class InstructionsEntity : TableEntity
    {
        public InstructionsEntity() : base()
        { }

        public InstructionsEntity(string adminId, int instructionId, string Instructions) 
            : base(adminId, string.Format("instructions_{0:00000000}", instructionId))
        {
            this.Instructions = Instructions;
        }

        public string Instructions { get; set; }

        public int Id
        {
            // Skips the 13 characters of "instructions_", so id 42 gives row key
            // "instructions_00000042" and Id 42.
            get { return Convert.ToInt32(RowKey.Substring(13)); }
        }
    }
}
