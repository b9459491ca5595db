/*
 * Lists kinds of action for questions and workout control.
 */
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
        Request,
        /// <summary>
        /// Underscore aliases reuse existing values, e.g. Stop_Workout equals StopWorkout (4).
        /// </summary>
        Ask_question = AskQuestion,
        Request_Workout = RequestWorkout,
        Stop_Workout = StopWorkout,
    }
}
