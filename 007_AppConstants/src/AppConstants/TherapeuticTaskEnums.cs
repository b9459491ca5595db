namespace Evvanor.VR.Shared
{
    /// <summary>
    /// Kinds of therapeutic tasks; the "type" attribute of a task in the therapeutic-task database names one.
    /// </summary>
    public enum TherapeuticTaskTypes
    {
        Unknown = 0,
        Game,
        Evaluation,
        Therapeutic,
        Special,
        Continual,
        Results,
        Activity,
        Distraction,
        Instructions,
        Configuration,
        Config,
        Preplay,
        Idle,
        Exercise,
        Demo,
        HardwareTest,
        Research,
        Main,
        Intervention,
        OneShot,
        Physiotherapist,
        Speed,
        TrajectoryTracing,
        VirtualTest,
        Walkingtransfering,
        FlyingGame,
        TREBasket,
        Activity1D,
        Activity2D,
    }

    /// <summary>
    /// How many players a therapeutic task takes; the "playerMode" of a task in the therapeutic-task database names one.
    /// </summary>
    public enum TherapeuticTaskPlayerModes
    {
        Unknown = 0,
        Normal,
        SinglePlayer,
        MultiPlayer,
        OnePlayerOrMoreEqualLocked,
        Exercise,
        OnePlayer,
        TwoPlayers,
        Solo,
        Multi,
        Both,
        SINGLE,
        BASIC,
        COMPETITIVE,
    }

    /// <summary>
    /// Report categories made up from therapeutic-task results rather than read from the statistics database.
    /// </summary>
    public enum PseudoCategories
    {
        PcsBalloonPop,
        PcsCirclingGame,
        PcsForwardsBack,
        PcsSpecializedTaskGame,
        PcsUpAndDown,
    }

    /// <summary>
    /// Skeleton joints in the order the tracker (Kinect v2) writes them.
    /// </summary>
    public enum JointType
    {
        SpineBase = 0,
        SpineMid = 1,
        Neck = 2,
        Head = 3,
        ShoulderLeft = 4,
        ElbowLeft = 5,
        WristLeft = 6,
        HandLeft = 7,
        ShoulderRight = 8,
        ElbowRight = 9,
        WristRight = 10,
        HandRight = 11,
        HipLeft = 12,
        KneeLeft = 13,
        AnkleLeft = 14,
        FootLeft = 15,
        HipRight = 16,
        KneeRight = 17,
        AnkleRight = 18,
        FootRight = 19,
        SpineShoulder = 20,
        HandTipLeft = 21,
        ThumbLeft = 22,
        HandTipRight = 23,
        ThumbRight = 24,
        /// <summary>Not written by the tracker: computed between the hips when missing.</summary>
        Spine = 25,
    }

    /// <summary>
    /// Statistic types of the TherapeuticTask category.
    /// </summary>
    public enum StatisticTypes
    {
        Launch = 0,
        // Romberg test (DevicesStatistics): the centre of pressure and its measures with eyes open and closed
        xEyesOpened,
        xEyesClosed,
        yEyesOpened,
        yEyesClosed,
        MaxDEVxEyesOpened,
        MaxDEVxEyesClosed,
        MaxDEVyEyesOpened,
        MaxDEVyEyesClosed,
        VELxEyesOpened,
        VELxEyesClosed,
        VELyEyesOpened,
        VELyEyesClosed,
        eyesOpenedPath,
        eyesClosedPath,
        eyesOpenedArea,
        eyesClosedArea,
        // supplementaryAdditionalTestStatistics
        ADDTTestResult,
        // Go/No-Go task (STAT_CATEGORY_GONOGO and its reaction times)
        STAT_TYPE_GONOGO__TASK_RESULTS,
        STAT_TYPE_GONOGO__REACTION_TIME,
        STAT_TYPE_GONOGO__MEAN_REACTION_TIME,
        STAT_TYPE_GONOGO__NUMBER_OF_TICK_STUMULES,
        STAT_TYPE_GONOGO_REACTION_TIME_NOGO_DISTRACTION,
        STAT_TYPE_GONOGO_REACTION_TIME_GO_NOGO,
    }

    /// <summary>
    /// Control modes named in code, by their id in the control-mode database.
    /// The ids stand in the control-mode database, which the repository does not hold: check them against it.
    /// </summary>
    public enum ControlModes
    {
        Tools_CalibrationInit = 1,
        BalancePoolStabilometry = 2,
        BalancePool_Flag_Small = 3,
        FreeSBIONG_Ng_Android_GameGoumaan_HighJump = 4,
        FreeSBIONG_Ng_Android_GameGoumaan_HighJumpFullscreen = 5,
        FreeSBIONG_Ng_Android_GameGoumaan_HighJumpFullscreenSeance = 6,
    }

    /// <summary>
    /// Therapeutic tasks whose results make up a pseudo report category (PseudoCategories.Pcs&lt;task&gt;).
    /// </summary>
    public enum TherapeuticTasks
    {
        BalloonPop,
        CirclingGame,
        ForwardsBack,
        SpecializedTaskGame,
        UpAndDown,
    }
}
