using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// Modules an admin returned to its distributor (from the server's giveback log).
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities.Entities.Trade")]
    public class Giveback
    {
        [DataMember]
        public string DistributorId { get; set; }

        [DataMember]
        public string AdminId { get; set; }

        [DataMember]
        public DateTime CreationDate { get; set; }

        [DataMember]
        public XElement xModulesToReturn { get; set; }

        /// <summary>
        /// A giveback for the design-time view model (GivebackDetailsViewModel.Fake).
        /// </summary>
        public static Giveback FakeGiveback()
        {
            return new Giveback { DistributorId = "distributor", AdminId = "admin", CreationDate = DateTime.Now, xModulesToReturn = new XElement("ModulesToReturn") };
        }

        /// <summary>
        /// The admin's institution name (the distributor's screens fill it in).
        /// </summary>
        public string AdminName { get; set; }

        public string AdminDescription
        {
            get { return string.IsNullOrEmpty(AdminName) ? AdminId : string.Format("{0} ({1})", AdminName, AdminId); }
        }

        /// <summary>
        /// The returned modules as products: one offline licence per returned &lt;Product id IsDemo/&gt;.
        /// </summary>
        public ObservableCollection<Product> Products
        {
            get
            {
                return new ObservableCollection<Product>(xModulesToReturn.Elements("Product")
                    .GroupBy(p => new { Id = (int)p.Attribute("id"), IsDemo = (bool?)p.Attribute("IsDemo") ?? false })
                    .Select(g => new DistributorProduct(g.Key.Id, g.Count(), LicenceType.Offline, g.Key.IsDemo)));
            }
        }
    }
}
