namespace Evvanor.Common.Utility
{
    public enum ActionTypes
    {
        AskQuestion,
        RequestWorkout,
        PauseWorkout,
        ResumeWorkout,
        StopWorkout,
        WaitForTaskEnd,
    }
}
