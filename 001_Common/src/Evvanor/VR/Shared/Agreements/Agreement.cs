namespace Evvanor.VR.Shared.Agreements
{
    /// <summary>
    /// A legal agreement users accept (its type and the version in force).
    /// </summary>
    public class Agreement
    {
        public string Type { get; set; }

        public string Version { get; set; }
    }
}
