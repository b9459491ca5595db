/*
 * A narrow row view holding only HomeTherapyActiveTo; its keys come from the caller or from the
 * table read.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class ConnectionAdminToPatientInventoryEntity : TableEntity
    {
        public DateTime HomeTherapyActiveTo { get; set; }

        public ConnectionAdminToPatientInventoryEntity() { }
    }
}
