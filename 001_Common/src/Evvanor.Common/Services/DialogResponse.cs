namespace Evvanor.Common.Services
{
    public enum DialogResponse
    {
        Cancel = 0,
        No,
        None,
        OK,
        Yes
    }
}
