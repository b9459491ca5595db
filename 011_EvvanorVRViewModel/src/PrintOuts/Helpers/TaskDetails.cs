/*
 * Plain value holding a task's name, date, device name and image bytes.
 */
namespace Evvanor.VR.ViewModel.PrintOuts.Helpers
{
    public struct TaskDetails
    {
        public string TaskName;
        public string TaskDate;
        public string DeviceName;
        public byte[] TTFImage;
    }
}
