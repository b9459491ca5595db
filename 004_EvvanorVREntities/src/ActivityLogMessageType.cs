namespace Evvanor.VR.Entities
{
    /// <summary>
    /// Action written to the activity log; the log keeps its name as ActionType.
    /// </summary>
    public enum ActivityLogMessageType
    {
        Login,
        LoggedIn,
        GetSubcription,
        DownloadedSubscription,
        GDPR_InformationDelivered,
        AgreementAcceptanceSaved,
        AgreementConfirmed,
        UserPasswordChange,
        CreatedTherapist,
        EditedTherapist,
        DeletedTherapist,
        PatientCreated,
        PatientEdited,
        ModifyPatient,
        MODIFIED_PATIENT,
        MODIFIED_PATIENT_PASSWORD,
        PatientSuspended,
        PatientUnsuspended,
        AssignedPatientSmartcard,
        UpdatedOfflinePatientId,
        SendWorkout,
        UploadWorkout,
        CloneWorkout,
        RemoveWorkout,
        WorkoutTemplateCreated,
        WorkoutTemplateRemoved,
        TrainingPlanCommited,
        TrainingPlanRemoved,
        ReturnedDeletedModules,
    }
}
