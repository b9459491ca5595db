using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Services;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// The products that are not modules of the modules database (their ids are those of the distributor's inventory).
    /// </summary>
    public enum StaticProduct
    {
        PatientPanelInstance = 1,
        HomeTherapy = 2,
        FaceRecognition = 19,
    }

    /// <summary>
    /// An item of an order (the Product elements of Order.xOrderBody):
    /// &lt;Product Id Type IsDemo UnitPrice&gt;&lt;Targets&gt;&lt;PPI GlobalId Quantity/&gt; or &lt;Admin Quantity/&gt; ...&lt;/Targets&gt;&lt;/Product&gt;.
    /// Its quantity is the sum of its targets' quantities (licences or days).
    /// </summary>
    public abstract class Product
    {
        protected Product(int id, LicenceType type, bool isDemo)
        {
            XProduct = new XElement("Product", new XAttribute("Id", id), new XAttribute("Type", Enum.GetName(typeof(LicenceType), type)), new XAttribute("IsDemo", isDemo),
                new XAttribute("UnitPrice", 0), new XElement("Targets"));
        }

        protected Product(XElement xProduct)
        {
            XProduct = xProduct;
        }

        public XElement XProduct { get; private set; }

        /// <summary>
        /// Called when the product changes, so that the order holding it keeps its body.
        /// </summary>
        internal Action Changed { get; set; }

        public int Id
        {
            get { return (int)XProduct.Attribute("Id"); }
        }

        public LicenceType Type
        {
            get { return (LicenceType)Enum.Parse(typeof(LicenceType), (string)XProduct.Attribute("Type") ?? nameof(LicenceType.Online)); }
        }

        public bool IsOnline
        {
            get { return Type == LicenceType.Online; }
        }

        public bool IsDemo
        {
            get { return (bool?)XProduct.Attribute("IsDemo") ?? false; }
        }

        /// <summary>
        /// The name the order gives, or the product's name from the dictionary (product{id}Name).
        /// </summary>
        public string Name
        {
            get { return (string)XProduct.Attribute("Name") ?? InstanceFactory.GetInstance<IDialogService>().GetText("product" + Id + "Name"); }
        }

        public int Quantity
        {
            get { return XProduct.Element("Targets").Elements().Sum(t => (int?)t.Attribute("Quantity") ?? 0); }
        }

        public double UnitPrice
        {
            get { return (double?)XProduct.Attribute("UnitPrice") ?? 0; }
            set
            {
                XProduct.SetAttributeValue("UnitPrice", value);
                Changed?.Invoke();
            }
        }

        public double TotalPrice
        {
            get { return UnitPrice * Quantity; }
        }

        protected void AddTarget(XElement xTarget)
        {
            XProduct.Element("Targets").Add(xTarget);
        }

        /// <summary>
        /// The product a Product element of an order describes.
        /// </summary>
        public static Product FromXml(XElement xProduct)
        {
            int id = (int)xProduct.Attribute("Id");
            if (id == (int)StaticProduct.HomeTherapy)
                return new HomeTherapyProduct(xProduct);
            if (id == (int)StaticProduct.FaceRecognition)
                return new FaceRecognitionProduct(xProduct);
            if (xProduct.Element("Targets").Elements("PPI").Any())
                return id == (int)StaticProduct.PatientPanelInstance ? (Product)new PPIProduct(xProduct) : new PPIModuleProduct(xProduct);
            return new DistributorProduct(xProduct);
        }
    }

    /// <summary>
    /// Licences of a module a distributor orders for its inventory (or returns to it).
    /// </summary>
    public class DistributorProduct : Product
    {
        public DistributorProduct(int id, int quantity, LicenceType type, bool isDemo) : base(id, type, isDemo)
        {
            AddTarget(new XElement("Distributor", new XAttribute("Quantity", quantity)));
        }

        internal DistributorProduct(XElement xProduct) : base(xProduct)
        {
        }
    }

    /// <summary>
    /// Days of home therapy for an admin or a patient.
    /// </summary>
    public class HomeTherapyProduct : Product
    {
        public HomeTherapyProduct(UserType target, int days) : base((int)StaticProduct.HomeTherapy, LicenceType.Online, false)
        {
            AddTarget(new XElement(target.ToString(), new XAttribute("Quantity", days)));
        }

        internal HomeTherapyProduct(XElement xProduct) : base(xProduct)
        {
        }

        public int TargetHomeTherapyDays
        {
            get { return Quantity; }
        }
    }

    /// <summary>
    /// Days of face recognition for an admin.
    /// </summary>
    public class FaceRecognitionProduct : Product
    {
        public FaceRecognitionProduct(int days) : base((int)StaticProduct.FaceRecognition, LicenceType.Online, false)
        {
            AddTarget(new XElement("Admin", new XAttribute("Quantity", days)));
        }

        internal FaceRecognitionProduct(XElement xProduct) : base(xProduct)
        {
        }
    }

    /// <summary>
    /// Patient-panel instances: per instance (global id) one offline licence or the days an online one is extended by.
    /// </summary>
    public class PPIProduct : Product
    {
        public PPIProduct(LicenceType type, Tuple<Guid, int> target) : this((int)StaticProduct.PatientPanelInstance, type, false, target)
        {
        }

        protected PPIProduct(int id, LicenceType type, bool isDemo, Tuple<Guid, int> target) : base(id, type, isDemo)
        {
            TargetPPIs.Add(target);
        }

        internal PPIProduct(XElement xProduct) : base(xProduct)
        {
        }

        /// <summary>
        /// The instances (global id, licences or days) the product is for; adding one adds it to the order.
        /// </summary>
        public ObservableCollection<Tuple<Guid, int>> TargetPPIs
        {
            get
            {
                if (_targetPPIs == null)
                {
                    _targetPPIs = new ObservableCollection<Tuple<Guid, int>>(XProduct.Element("Targets").Elements("PPI")
                        .Select(t => new Tuple<Guid, int>((Guid)t.Attribute("GlobalId"), (int)t.Attribute("Quantity"))));
                    _targetPPIs.CollectionChanged += (sender, e) =>
                    {
                        foreach (Tuple<Guid, int> target in e.NewItems ?? new List<Tuple<Guid, int>>())
                        {
                            AddTarget(new XElement("PPI", new XAttribute("GlobalId", target.Item1), new XAttribute("Quantity", target.Item2)));
                        }
                        Changed?.Invoke();
                    };
                }
                return _targetPPIs;
            }
        }

        private ObservableCollection<Tuple<Guid, int>> _targetPPIs;
    }

    /// <summary>
    /// A module on patient-panel instances: per instance one offline licence or the days of an online one.
    /// </summary>
    public class PPIModuleProduct : PPIProduct
    {
        public PPIModuleProduct(int moduleId, LicenceType type, bool isDemo, Tuple<Guid, int> target) : base(moduleId, type, isDemo, target)
        {
        }

        internal PPIModuleProduct(XElement xProduct) : base(xProduct)
        {
        }
    }
}
