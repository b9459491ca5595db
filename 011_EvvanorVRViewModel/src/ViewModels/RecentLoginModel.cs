/*
 * Pairs a recent login string with its initial; both are set by the constructor and remain
 * settable.
 */
namespace Evvanor.VR.ViewModel.ViewModels
{
    public class RecentLoginModel
    {
        public RecentLoginModel(string login, string initial)
        {
            Login = login;
            Initial = initial;
        }

        public string Login { get; set; }
        public string Initial { get; set; }
    }
}
