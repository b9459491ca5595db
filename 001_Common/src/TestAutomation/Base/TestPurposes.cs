namespace Evvanor.Common.TestAutomation
{
    public enum TestPurposes
    {
        PreplayOn,
        PreplayOff,
        SampleCM_Horizontal_1D,	// requires control mode selection dialog
        SampleCM_Vertical_1D,	// requires control mode selection dialog
        SampleCM_2D,	// requires control mode selection dialog
        Accuracy_100,         // accuracy over 75 will be chosen when setting the highest accuracy
        Accuracy_0,             // accuracy over 75 was chosen when setting the low accuracy, so it is the opposite of Accuracy_100
        Points, // inverse is not a points test -> there will be additional CM_Horizontal1D before the proper test

        StatisticsReset,	// resetting parameters can cause problems with automated calculations
        Parameters,

        ControlMode,    // tests min and max range
        Statistics_DeviceDependent, // real movements needed
        Statistics_DeviceIndependent,   // only one or two control modes
        ConfigTask,     // therapist panel
        Visual,         // only visual reference comparison
        Manual,        // no tests at all,
        ExerciseStart,
        ExerciseFinish,
        ExerciseFocusArmStart,
        ExerciseHandSwapped,
        ExerciseHandsReturned,
        ExerciseModeActive,
        ExerciseModeInactive,
        ExerciseModeInterupted,
        ExerciseSetAboveThreshold,
        ExerciseSetBelowThreshold,
        ExcercisePlayback,
        ExcerciseSetFinish,
        ExcerciseSetStart,
        ExcerciseVisualizerStart,
        ExcerciseVisualizerStop,
        ImagesAndDataWithoutDiff,
        RestStart,
    }
}
