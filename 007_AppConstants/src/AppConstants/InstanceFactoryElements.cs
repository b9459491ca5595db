namespace Evvanor.VR.Shared
{
    /// <summary>
    /// Keys of the data registered in InstanceFactory (the XML databases and texts).
    /// </summary>
    public enum InstanceFactoryElements
    {
        TherapeuticTasks,
        ControlMode,
        Statistics,
        Devices,
        FormalTexts,
        Dictionary,
        TermsOfUse,
        PrivacyPolicy,
        AllModulesFromDB,
        VRConfiguration,
        DBTherapeuticTasks = TherapeuticTasks,
        IgeUserLicences = AllModulesFromDB,
        SoftwareInfo = AllModulesFromDB,
    }
}
