namespace Evvanor.VR.Shared
{
    /// <summary>
    /// Ids of texts of the dictionary (translated by ILanguageService.GetText).
    /// </summary>
    public static class LanguageTag
    {
        public const string groupWithDrug = nameof(groupWithDrug);
        public const string research = nameof(research);
        public const string sampleResearch = nameof(sampleResearch);
        public const string sampleResearchDescription = nameof(sampleResearchDescription);
        public const string selectServer = nameof(selectServer);
        public const string withoutMedications = nameof(withoutMedications);
    }
}
