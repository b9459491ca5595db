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
    }
}
