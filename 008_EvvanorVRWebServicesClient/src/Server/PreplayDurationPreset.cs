namespace Evvanor.VR.WebServicesClient.Server
{
    public enum PreplayDurationPreset
    {
        None = 0,
        s20 = 1,
        s30 = 2,
        Manual = 3
    }
}
