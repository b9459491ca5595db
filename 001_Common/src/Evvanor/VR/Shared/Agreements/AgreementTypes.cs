namespace Evvanor.VR.Shared.Agreements
{
    /// <summary>
    /// The agreement types (AgreementAcceptance.Type), named as the agreements in force are (AgreementsPresenter).
    /// </summary>
    public static class AgreementTypes
    {
        public const string PROTECTION_DATA = nameof(InstanceFactoryElements.PrivacyPolicy);
        public const string TERMS_AND_CONDITIONS = nameof(InstanceFactoryElements.TermsOfUse);
    }
}
