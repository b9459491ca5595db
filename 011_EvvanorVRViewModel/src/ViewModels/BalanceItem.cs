/*
 * Holds one row of a product balance: who the counterpart was, when it happened, which product
 * line it covers, its quantity and the running inventory state after it. IsDemo and Type turn the
 * product's demo flag and licence type into display labels. Subclasses fill these fields from an
 * order or a giveback.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;
using System;

namespace Evvanor.VR.ViewModel.ViewModels
{
    public class BalanceItem
    {
        public string ClientId { get; set; }
        public string ClientName { get; set; }
        public string VendorId { get; set; }

        public DateTime Created { get; set; }
        public Product Product { get; set; }
        /// <summary>
        /// Virtual so that order rows can compute the quantity instead of storing it.
        /// </summary>
        public virtual int Quantity { get; set; }
        /// <summary>
        /// Written by ProductBalanceViewModel.FillInventoryState as a running total of Quantity.
        /// </summary>
        public virtual int InventoryState { get; set; }
        public virtual string ClientDescription { get; set; }
        public virtual string Comments { get; set; }
        /// <summary>
        /// Reads Product on every call, so Product must be set before this label or Type is bound.
        /// </summary>
        public string IsDemo { get { return Product.IsDemo ? "DEMO" : "FULL"; } }
        /// <summary>
        /// Any licence type other than Local is labelled "ONLINE".
        /// </summary>
        public string Type { get { return Product.Type == LicenceType.Local ? "LOCAL" : "ONLINE"; } }

        public BalanceItem() { }        
        /// <summary>
        /// Builds one sample row with a local, non-demo product and quantity 2, used by
        /// ProductBalanceViewModel.Fake.
        /// </summary>
        public static BalanceItem FakeBalanceItem()
        {
            DistributorProduct distributorProduct = new DistributorProduct(6, 1, LicenceType.Local, false);
            return new BalanceItem() { Quantity = 2, ClientId = "532", ClientName = "fgdfd", Created = DateTime.Now, VendorId = "34", Product = distributorProduct };
        }
    }    
}
