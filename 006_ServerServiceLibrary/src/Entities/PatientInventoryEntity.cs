/*
 * Azure table entity that holds a patient's inventory as a single string property.
 */
using Microsoft.WindowsAzure.Storage.Table;
namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class PatientInventoryEntity : TableEntity
    {
        public string xInventory { get; set; }

        public PatientInventoryEntity() : base() { }
    }
}
