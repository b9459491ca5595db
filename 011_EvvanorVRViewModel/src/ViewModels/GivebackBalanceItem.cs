/*
 * Builds a balance row from a returned-product record (Giveback) and one of its product lines. The
 * constructor copies the counterpart, distributor and date from the giveback. The client
 * description is read from the giveback each time it is requested.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.ViewModels
{
    public class GivebackBalanceItem : BalanceItem
    {
        public Giveback Giveback{ get; set; }
        public GivebackBalanceItem() { }
        public GivebackBalanceItem(Giveback giveback, Product product) : base()
        {
            Product = product;
            // The quantity is taken as stored on the product line, without the sign change that
            // order rows apply.
            Quantity = Product.Quantity;
            Giveback = giveback;
            // AdminName must already be resolved when this runs, because it is copied once here.
            ClientId = Giveback.AdminId;
            ClientName = Giveback.AdminName;                  
            VendorId = Giveback.DistributorId;
            Created = Giveback.CreationDate;
            Comments = "";
        }
        /// <summary>
        /// Throws if Giveback was never set, as happens with the parameterless constructor.
        /// </summary>
        public override string ClientDescription => Giveback.AdminDescription;
    }
}
