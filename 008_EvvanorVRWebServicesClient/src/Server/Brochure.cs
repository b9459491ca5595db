using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Shared;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A producer brochure: its name, kind and the id of what it describes (a module id for module brochures).
    /// </summary>
    public class Brochure
    {
        public Brochure(string name, BrochureTypes type, int id)
        {
            Name = name;
            Type = type;
            Id = id;
        }

        public string Name { get; set; }

        public BrochureTypes Type { get; set; }

        public int Id { get; set; }

        public static Brochure GetPatientBrochure()
        {
            return new Brochure("PatientGuide", BrochureTypes.PatientGuide, 0);
        }

        public static Brochure GetLocalServerManagerBrochure()
        {
            return new Brochure("LocalServerManagerGuide", BrochureTypes.LocalServerManagerGuide, 0);
        }

        public static Brochure GetAdminBrochure()
        {
            return new Brochure("AdminGuide", BrochureTypes.AdminGuide, 0);
        }

        public static Brochure GetDistributorBrochure()
        {
            return new Brochure("DistributorGuide", BrochureTypes.DistributorGuide, 0);
        }

        public static Brochure GetTherapistBrochure()
        {
            return new Brochure("TherapistGuide", BrochureTypes.TherapistGuide, 0);
        }

        /// <summary>
        /// The user guides and a brochure of each module of the modules database.
        /// </summary>
        public static ObservableCollection<Brochure> GetAllBrochures()
        {
            var brochures = new ObservableCollection<Brochure>
            {
                GetPatientBrochure(), GetLocalServerManagerBrochure(), GetTherapistBrochure(), GetAdminBrochure(), GetDistributorBrochure()
            };
            var xModules = InstanceFactory.GetInstance<XElement>(InstanceFactoryElements.AllModulesFromDB.ToString()).Elements("Module");
            foreach (var id in xModules.Select(xModule => (int)xModule.Attribute("id")))
                brochures.Add(new Brochure("product" + id + "Name", BrochureTypes.Module, id));
            return brochures;
        }

        /// <summary>
        /// The name in the language, from the dictionary.
        /// </summary>
        public string GetName(string language)
        {
            return InstanceFactory.GetInstance<IDialogService>().GetText(Name, language);
        }
    }
}
