/*
 * Table-storage row holding one string column, xInventory; its keys are set by the caller.
 */
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class DistributorInventoryEntity : TableEntity
    {
        public string xInventory { get; set; }

        public DistributorInventoryEntity()
        {
        }
    }
}
