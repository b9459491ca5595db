namespace Evvanor.VR.Shared
{
    /// <summary>
    /// Categories of the statistics a therapeutic task records (the CategoryId of a statistic).
    /// </summary>
    public enum StatisticCategories
    {
        Unknown = 0,
        Balance,
        BalanceDeviation,
        Balancing,
        BreakTime,
        CAT_AV,
        CAT_BAL_COP_ML,
        CAT_FMP_TI_HHD_MT,
        CAT_FMP_TI_HHD_RE,
        CAT_FMP_TI_SVHD_MT,
        CAT_FMP_TI_VHD_MT,
        CAT_HR,
        CAT_SPE_BCK,
        CAT_SPE_BFK,
        CAT_SPE_CDV,
        CAT_SPE_CER,
        CAT_SPE_CFD,
        CAT_SPE_CFV,
        CAT_SPE_CHK,
        CAT_SPE_CKX,
        CAT_SPE_CRH,
        CAT_SPE_CSD,
        CAT_SPE_REA,
        CAT_SPE_UNKNOWN,
        CAT_TT_PTS,
        CAT_TT_TI_BALL_TT,
        CAT_TT_TI_FORW_TT,
        CAT_TT_TI_OBL_TT,
        CAT_TT_TI_SIDE_TT,
        CAT_TT_TI_VERT_TT,
        cm_ScaleBar,
        CogniStrength,
        Conditions,
        Coordination,
        Count,
        CountDeviation,
        DevicesStatistics,
        DistanceCalibration,
        DownloadedExercise,
        DualTask,
        DynamicRomberg,
        EcgPerSecond,
        EcgPerSecondSeriesMax,
        EcgPerSecondSeriesMin,
        EcgQrsToQrsIntervals,
        EcgSignalQualityEstimate,
        EcgWindowed,
        EmgProcessing,
        ExerciseSummary,
        FitnessTest,
        Flexibility,
        FukudaStepping,
        Gait,
        GaitAnalysis,
        Games,
        GoNoGo,
        GoNoGoSummary,
        GoNoGoTimings,
        Hand,
        HRV,
        ImportantValues,
        Inclination,
        InnerStrength,
        Internal,
        LaunchedTT,
        LegLoad_LegLoadAvgAmplitude,
        LegLoadAmplitude,
        LiftMovementEvent,
        ManipulationSpeedDeviation,
        ManipulationSpeedWeighted,
        MarkersAndMisc,
        MaximumAngle,
        MaximumMuscleActivity,
        MemoryTest,
        MemoryTestSummary,
        MovingSpeed,
        MovingThrough,
        Muscle,
        MuscleStrengthAssessment,
        OxygenSaturation,
        Pillar,
        PointsPerTask,
        PostureControlEvent,
        PronunciationAssessment,
        RangeOfMotion,
        RepeatOrStimulate,
        Romberg,
        RombergBalance,
        ScaleBar,
        Score,
        SimilarityScoreAndErrors,
        Sound,
        SpecificStepTest,
        SpeedTest,
        StabilityTest,
        STAT_CATEGORY_COLOR_TASK,
        STAT_CATEGORY_GONOGO,
        StatisticTest,
        Statokinezyterapia,
        StepsTest,
        steptestStatisticTypes,
        Strength,
        StrengthAssessments,
        StrengthTests,
        supplementaryAdditionalTestStatistics,
        Supplier,
        Supportive,
        SupportiveOnly,
        TherapeuticTask,
        Timer,
        TrainingBasic,
        TrunkMovementEvent,
        TypeOfStat1,
        UnterbergerStepping,
        Weight,
        _150_TestSacc = 150,
        _160_TestPoursuite = 160,
        _200_EquilibriumScore = 200,
        _510_CERVICALTEST = 510,
        _520_SubjectiveVerticalaxis = 520,
        _540_VOR = 540,
        _570_OptimAngulaire = 570,
        _950_TherapeuticTask = 950,
        _10001_PosturalRetroPulsion = 10001,
        _10002_Romberg = 10002,
        _10005_Vos = 10005,
        _10007_RotationalTrackTest = 10007,
        VideoData,
        PostureReading,
        StatisticsSensorSplitsMechacardium = DevicesStatistics,
    }

    public enum CalculationMethods
    {
        None,
        Average,
        Last,
        Max,
        Min,
        Sum,
        Mode,
    }

    public enum UnitSystems
    {
        Metric = 0,
        Metrical = Metric,
        Imperial = 1,
        imperial = Imperial,
    }

    public enum SupportiveOnlyTypes
    {
        Deviation,
        AngularDeviation,
        StepsCount,
        IsAditionalTestRequired,
        maximum_intensity,
        ML_Left,
        ML_Right,
        ProgramDifficultyLevel,
        EO_Maximum_ShoulderFlexion,
        EO_DistanceTraveled_ShoulderFlexion,
        ProgramId,
        OO_IterationCoefficient,
        OO_CurrentMeasure,
        WeeklyPlanSessionId,
        WeeklyPlanProgramId,
        capacity,
        ProgramPrep,
        CM_Strength,
        CM_Range,
        LegBalance,
        TimeTillConsensus,
        AccelerationLLAbsolute,
        AccelerationRLAbsolute,
        AccelerationLAAbsolute,
        AccelerationRAAbsolute,
        SyncQuality,
        RespeckRate,
        TrunkAngularVelocity,
        ArmBalance,
        ArmMovedArea,
        TrunkAngle,
        MeanStepHeight,
        MeanStepWidth,
        MeanStepLength,
        MeanStepLengthSuccess,
        MVIC_Extension,
        MVIC_Flexion,
        GenericSignalECGSignal,
        GenericSignalPotsDebug1,
        MeanSpikeDistTrunkExtension,
        RMSSEMGTrunkExtension,
        StepLengthChange,
        SignalChangeRateTrunkExtension,
        GenericSignalMuscleActivity,
        GenericSignal0To1000,
        GenericEDABL,
        GenericEDABR,
        GenericSignalDurationPositiveSteepSlope,
        GenericSignalDurationNegativeSteepSlope,
        GenericSignalDurationPositiveFlatSlope,
        GenericSignalDurationNegativeFlatSlope,
        TreadmillBeltSpeed,
        RespeckBreaths,
        IsometricHipExtension,
        IsometricKneeExtension,
        UnknownMeasurement,
        UnloadDiffLeft,
        UnloadDiffRight,
        ForceRacesPlot,
        StepClassification,
        StepPerMinRight,
        StepAsymPerLeft,
        StepAsymPerRight,
        RombergForceAreaEO,
        RombergForceAreaEC,
        GenericSignalDisplacement,
        GenericSignalMuscleActivityAdditionalScore,
        GenericEngines0To1000AdditionalScore,
        GenericSignalDisplacementAdditionalScore,
        SyncStatus,
    }

    public enum RombergTestTypes
    {
        BestObtainedTime,
        LastObtainedTime,
        AbsoluteObtainedTime,
        RelativeObtainedTime,
        LateralNormal,
        LateralSpread,
        AnteriorNormal,
        AnteriorSpread,
        UnstabilityNormal,
        UnstabilityNormalLeft,
        UnstabilityNormalRight,
        UnstabilityNormalLeftRight,
        DistanceLeftForward,
        DistanceRightForward,
        DistanceLeftBackward,
        DistanceRightBackward,
        SideDeviationDistance,
        Circumference,
        MaximumSpeedLeft,
        MaximumSpeedRight,
        MaximumSpeedForward,
        MaximumSpeedBackward,
        AreaEyesOpen,
        AreaEyesClosed,
        BalanceAreaRatio,
        RatioDeviationTimeLeftSide,
        RatioDeviationTimeRightSide,
        BalanceAreaFootPrintRatio,
    }

    public enum GoNoGoTestTypes
    {
        Accuracy,
        InteractionAlgorithm,
        ControlSchemeNumber,
        FrequencyTrigger,
        MaxDuration,
        InitialRespiratoryRatePerMinute,
        VoluntaryRespiratoryRatePerMinute,
        GameHotSwitch_Used,
        CorrectDecision,
        SimpleReaction,
        ChoiceReaction,
        LeftTrials,
        RightTrials,
        Repetitions,
        AdherentReaction,
    }

    public enum FukudaSteppingTestTypes
    {
        YesNo,
        Distance,
        Angle,
    }

    [System.Flags]
    public enum PronunciationAssessmentTypes
    {
        WordStatistic = 1 << 0,
        ProsodyScore = 1 << 1,
        SpeechkitAccuracyScore = 1 << 2,
        IPSAccuracyScore = 1 << 3,
        IPSFluencyScore = 1 << 4,
        SpeechingRate = 1 << 5,
        Hesitation = 1 << 6,
        ErrorType = 1 << 7,
        CategoryPhoneme = 1 << 8,
        CategorySyllable = 1 << 9,
        CategoryWord = 1 << 10,
        CategorySentence = 1 << 11,
        CategoryParagraph = 1 << 12,
        CategoryFreeSpeech = 1 << 13,
    }

    /// <summary>
    /// Error of a pronounced word; the value of a PronunciationAssessmentTypes.ErrorType statistic.
    /// </summary>
    public enum PronunciationAssessmentErrorType
    {
    }

    public enum RangeOfMotionTypes
    {
        MaxShoulderFlexionHoldingDistanceSingle,
        MaxShoulderInward,
        MaxShoulderFlexionHoldingDistance,
        MaxShoulderAbductionHoldingDistance,
        MaxShoulderExtensionHoldingDistance,
    }

    public enum StrengthTypes
    {
        RF_Maximum_ShoulderFlexion,
        DistanceTraveled_ShoulderFlexion,
        RF_Maximum_ShoulderAbduction,
        DistanceTraveled_ShoulderAbduction,
        ExtensionToFlexionRatio,
        MaximumForce,
        MaximumAssistiveForceExt,
        MaximumAssistiveForceFlex,
        MaximumAssistiveForceAct,
        MaximumAssistiveForcePass,
        MVIC,
    }

    public enum StepsTestTypes
    {
        Resistance,
        MaxResistance,
        LeftBodyRightBody,
        LeftRightAligned,
        LeftRightCrossed,
        Forward,
        Backwards,
        Sideways,
        TPM,
        MiddlePosition,
    }

    public enum StabilityTestTypes
    {
        LeftSideTime,
    }

    public enum UnterbergerTestTypes
    {
        AngleAvg,
        AngleDetail,
    }

    public enum BalanceTypes
    {
        Balance,
        Fluency,
        CenterOfMass,
    }

    /// <summary>
    /// Statistic types of the Supplier category: the files a supplier's device records beside the values.
    /// </summary>
    public enum SupplierStatisticTypes
    {
        MyoMovieFile,
        Skeleton,
        Audio,
        Json,
    }

    /// <summary>
    /// Statistic types of the Balance category that are not a protocol phase.
    /// </summary>
    public enum BalanceGeneralStatTypes
    {
        ProtocolResult,
    }
}
