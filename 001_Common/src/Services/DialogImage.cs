namespace Evvanor.Common.Services
{
    public enum DialogImage
    {
        Error,
        Warning,
        Alert,
        Information,
    }
}
