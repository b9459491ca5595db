/*
 * Carries one settable admin login string and has no behaviour.
 */
namespace Evvanor.VR.ViewModel.Models
{
    public class SandboxInfoModel
    {
        public string AdminLogin { get; set; }
    }
}
