/*
 * Records which distributor holds a module in a country. The country is the partition key and the
 * module is the row key, so each country and module pair has at most one row and therefore one
 * distributor.
 */
using Evvanor.VR.Entities;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class ExclusivityEntity : TableEntity
    {
        public ExclusivityEntity() : base()
        { }

        public ExclusivityEntity(Exclusivity e) : base(e.Country, e.Module)
        {
            DistributorId = e.DistributorId;
        }

        public Exclusivity ConvertToExclusivity()
        {
            Exclusivity exclusivity = new Exclusivity();
            exclusivity.Country = this.PartitionKey;
            exclusivity.Module = this.RowKey;
            exclusivity.DistributorId = this.DistributorId;
            return exclusivity;
        }

        public string DistributorId { get; set; }
    }
}
