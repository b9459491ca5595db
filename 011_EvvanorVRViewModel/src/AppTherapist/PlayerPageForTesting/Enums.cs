/*
 * Player question kinds with explicit values 0, 1 and 2.
 */
namespace Evvanor.VR.ViewModel.AppTherapist
{
    public enum PlayerQuestionType
    {
        RealTime = 0,
        Post = 1,
        NonPlayable = 2,
    }
}
