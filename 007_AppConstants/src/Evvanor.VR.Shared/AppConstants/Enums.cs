namespace Evvanor.VR.Shared
{
    public enum LegalDocumentTypes { PatientGDPRInformation, TherapistGDPRInformation, AdminGDPRInformation };

    public enum ServerTypes { Unknown, Azure, WindowsService, Both, LocalAzure, LocalDatabase}

    public enum TestPurposes { PreplayOn, PreplayOff, SampleCM_Horizontal_1D, SampleCM_Vertical_1D, SampleCM_2D, Accuracy_100, Accuracy_0, Points, StatisticsReset,

        Parameters, ControlMode, Statistics_DeviceDependent, Statistics_DeviceIndependent, ConfigTask, Manual }
}
