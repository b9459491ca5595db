namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// The title page of a brochure: its name, the software version it describes and the id of the
    /// hardware module it is about (0 for the user guides).
    /// </summary>
    public class BrochureTitlePrintOutModel : IBrochurePagePrintOutModel
    {
        public BrochureTitlePrintOutModel(string title, string softwareVersion, int id)
        {
            Title = title;
            SoftwareVersion = softwareVersion;
            Id = id;
        }

        public int PageNumber { get; set; }

        public string Title { get; }

        public string SoftwareVersion { get; }

        public int Id { get; }
    }
}
