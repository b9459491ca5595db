/*
 * Carries the navigation parameter for the product balance page: the chosen inventory product and
 * the distributor's id and institution name. ProductBalanceViewModel.Initialize casts its
 * parameter to this type and reads all three values. The setters are private, so the values are
 * fixed at construction.
 */
using Evvanor.VR.ViewModel.AppDistributor;

namespace Evvanor.VR.ViewModel.ViewModels
{
    public class ProductBalanceModel
    {
        public DistributorInventoryViewModel.InventoryProduct SelectedInventoryProduct { get; private set; }
        public string DistributorId { get; private set; }
        public string DistributorInstitutionName { get; private set; }

        /// <summary>
        /// Leaves every value null, so a page given this instance has no product or distributor to
        /// load.
        /// </summary>
        public ProductBalanceModel() { }
        public ProductBalanceModel(DistributorInventoryViewModel.InventoryProduct selectedInventoryProduct, string distributorId, string distributorInstitutionName)
        {
            SelectedInventoryProduct = selectedInventoryProduct;
            DistributorId = distributorId;
            DistributorInstitutionName = distributorInstitutionName;
        }
        /// <summary>
        /// Returns an empty instance. SelectedInventoryProduct is null in it.
        /// </summary>
        public static ProductBalanceModel FakeProductBalanceModel()
        {
            return new ProductBalanceModel();
        }
    }
}
