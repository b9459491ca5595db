/*
 * Declares two plain enums with no serialization attributes: BrochureTypes, whose members are
 * numbered by position and then followed by aliases that reuse their values, and HardwareType,
 * which numbers most members explicitly and then lets a trailing block count on from the last one.
 * Because several BrochureTypes names share a value, and the trailing HardwareType values come
 * from position alone, the alias lines and the order of the last block decide what numbers the
 * rest of the program sees. Nothing here holds state or runs; both enums are only sets of named
 * integers.
 */
namespace Evvanor.VR.WebServicesClient.Server {
    
    
    /// <summary>
    /// Members take values by position from 0: Module is 0, LocalServerManagerGuide 1, PatientGuide
    /// 2, and so on up to All at 9 and MULTIPLE_TASKS_SCREENSHOOTS at 10. Inserting or moving a
    /// member above the aliases renumbers everything after it, and the aliases follow their
    /// targets.
    /// </summary>
    public enum BrochureTypes {
        
        /// <remarks/>
        Module,
        
        /// <remarks/>
        LocalServerManagerGuide,
        
        /// <remarks/>
        PatientGuide,
        
        /// <remarks/>
        TherapistGuide,
        
        /// <remarks/>
        AdminGuide,
        
        /// <remarks/>
        DistributorGuide,
        
        /// <remarks/>
        ControlModesValidation,
        
        /// <remarks/>
        AppsValidation,
        
        /// <remarks/>
        TherapeuticTasksValidation,
        
        /// <remarks/>
        All,

        /// <remarks/>
        MULTIPLE_TASKS_SCREENSHOOTS,

        // The names the brochures screen gives the guides.
        AllBrochures = All,
        /// <summary>
        /// Each alias copies its target's value, so Patient equals PatientGuide at 2 and the two
        /// names are one value at run time; ToString on 2 may give either name, and a switch cannot
        /// list both as separate cases.
        /// </summary>
        Patient = PatientGuide,
        /// <summary>
        /// LSManager takes 1 from LocalServerManagerGuide; because aliases only rename existing
        /// members, the enum still has 11 distinct values, 0 through 10.
        /// </summary>
        LSManager = LocalServerManagerGuide,
        Therapist = TherapistGuide,
        Admin = AdminGuide,
        /// <summary>
        /// Distributor equals DistributorGuide at 5; a member added after this line without a value
        /// would take 6, the same value as ControlModesValidation.
        /// </summary>
        Distributor = DistributorGuide,
    }
    
    /// <remarks/>
    public enum HardwareType {
        
        /// <remarks/>
        Keyboard = 1,
        
        /// <remarks/>
        Mouse = 2,
        
        /// <remarks/>
        Touch = 3,
        
        /// <remarks/>
        RealSense = 4,
        
        /// <remarks/>
        KinectOne = 5,
        
        /// <remarks/>
        WebCam = 6,
        
        /// <remarks/>
        LeapMotion = 7,
        
        /// <remarks/>
        Oculus_Std = 8,
        
        /// <remarks/>
        Oculus_WithKinectOne = 9,
        
        /// <remarks/>
        Oculus_WithLeapMotion = 10,
        
        /// <remarks/>
        AlfaPlatform = 11,
        
        /// <remarks/>
        SigmaPlatform = 12,
        
        /// <remarks/>
        GammaPlatform = 13,
        
        /// <remarks/>
        Cubito_SagittalPlaneLeft = 14,
        
        /// <remarks/>
        Cubito_SagittalPlaneRight = 15,
        
        /// <remarks/>
        Cubito_FrontalPlaneLeft = 16,
        
        /// <remarks/>
        Cubito_FrontalPlaneRight = 17,
        
        /// <remarks/>
        Cubito_RollLeft = 18,
        
        /// <remarks/>
        Cubito_RollRight = 19,
        
        /// <remarks/>
        VectisMini_Left = 20,
        
        /// <remarks/>
        VectisMini_Right = 21,
        
        /// <remarks/>
        VectisAngle_Left = 22,
        
        /// <remarks/>
        VectisAngle_Right = 23,
        
        /// <remarks/>
        VectisForce_Left = 24,
        
        /// <remarks/>
        VectisForce_Right = 25,
        
        /// <remarks/>
        JupiterAngle = 26,
        
        /// <remarks/>
        JupiterForce = 27,
        
        /// <remarks/>
        Telko = 28,
        
        /// <remarks/>
        IStander = 30,
        
        /// <remarks/>
        ActiveLife = 31,
        
        /// <remarks/>
        VentriAngle = 32,
        
        /// <remarks/>
        VentriForce = 33,
        
        /// <remarks/>
        Pulmo = 34,
        
        /// <remarks/>
        BottleVr = 35,
        
        /// <remarks/>
        BalanceBoard = 36,
        
        /// <remarks/>
        AspelBike = 37,
        
        /// <remarks/>
        Kinect4A = 38,
        
        /// <remarks/>
        ItamRobot_Left = 39,
        
        /// <remarks/>
        ItamRobot_Right = 40,
        
        /// <remarks/>
        Sock = 41,
        
        /// <remarks/>
        Rifiuto = 43,
        
        /// <remarks/>
        OculusQuest = 44,
        
        /// <remarks/>
        CarpiMini_2D_L = 45,
        
        /// <remarks/>
        CarpiMini_2D_R = 46,
        
        /// <remarks/>
        CarpiMini_2DA_L = 47,
        
        /// <remarks/>
        CarpiMini_2DA_R = 48,
        
        /// <remarks/>
        CarpiMini_2DB_L = 49,
        
        /// <remarks/>
        CarpiMini_2DB_R = 50,
        
        /// <remarks/>
        CarpiMini_H_L = 51,
        
        /// <remarks/>
        CarpiMini_H_R = 52,
        
        /// <remarks/>
        CarpiMini_HA_L = 53,
        
        /// <remarks/>
        CarpiMini_HA_R = 54,
        
        /// <remarks/>
        CarpiMini_HB_L = 55,
        
        /// <remarks/>
        CarpiMini_HB_R = 56,
        
        /// <remarks/>
        CarpiMini_V_L = 57,
        
        /// <remarks/>
        CarpiMini_V_R = 58,
        
        /// <remarks/>
        CarpiMini_VA_L = 59,
        
        /// <remarks/>
        CarpiMini_VA_R = 60,
        
        /// <remarks/>
        CarpiMini_VB_L = 61,
        
        /// <remarks/>
        CarpiMini_VB_R = 62,
        
        /// <remarks/>
        Zed = 63,
        
        /// <remarks/>
        VectisV2Angle_Left = 64,
        
        /// <remarks/>
        VectisV2Angle_Right = 65,
        
        /// <remarks/>
        VectisV2Force_Left = 66,
        
        /// <remarks/>
        VectisV2Force_Right = 67,
        
        /// <remarks/>
        VectisLegsAngle_Left = 68,
        
        /// <remarks/>
        VectisLegsAngle_Right = 69,
        
        /// <remarks/>
        VectisLegsForce_Left = 70,
        
        /// <remarks/>
        VectisLegsForce_Right = 71,
        
        /// <remarks/>
        VectisMiniV2Angle_Left = 72,
        
        /// <remarks/>
        VectisMiniV2Angle_Right = 73,
        
        /// <remarks/>
        VectisMiniV2Force_Left = 74,
        
        /// <remarks/>
        VectisMiniV2Force_Right = 75,
        
        /// <remarks/>
        TelkoV2 = 76,
        
        /// <remarks/>
        WebcamPose = 77,
        
        /// <remarks/>
        XCogni = 78,
        
        /// <remarks/>
        Microphone = 79,
        
        /// <remarks/>
        WebcamHand = 80,
        
        /// <remarks/>
        ApoMyGlasses = 81,
        
        /// <remarks/>
        TreadmillWebcam = 82,
        
        /// <remarks/>
        OculusHands = 83,
        
        /// <remarks/>
        ManualexProAngle_FingerFlexionExtension = 84,
        
        /// <remarks/>
        ManualexProAngle_FlexionExtension_Left = 85,
        
        /// <remarks/>
        ManualexProAngle_FlexionExtension_Right = 86,
        
        /// <remarks/>
        ManualexProAngle_FlexionExtensionStick = 87,
        
        /// <remarks/>
        ManualexProAngle_GripScissors = 88,
        
        /// <remarks/>
        ManualexProAngle_GripStraight = 89,
        
        /// <remarks/>
        ManualexProAngle_Jar = 90,
        
        /// <remarks/>
        ManualexProAngle_PronationSupination_Left = 91,
        
        /// <remarks/>
        ManualexProAngle_PronationSupination_Right = 92,
        
        /// <remarks/>
        ManualexProAngle_RadialUlnarDeviation = 93,
        
        /// <remarks/>
        ManualexProAngle_Thumb = 94,
        
        /// <remarks/>
        ManualexProForce_FingerFlexionExtension = 95,
        
        /// <remarks/>
        ManualexProForce_FlexionExtension_Left = 96,
        
        /// <remarks/>
        ManualexProForce_FlexionExtension_Right = 97,
        
        /// <remarks/>
        ManualexProForce_FlexionExtensionStick = 98,
        
        /// <remarks/>
        ManualexProForce_GripScissors = 99,
        
        /// <remarks/>
        ManualexProForce_GripStraight = 101,
        
        /// <remarks/>
        ManualexProForce_Jar = 102,
        
        /// <remarks/>
        ManualexProForce_PronationSupination_Left = 103,
        
        /// <remarks/>
        ManualexProForce_PronationSupination_Right = 104,
        
        /// <remarks/>
        ManualexProForce_RadialUlnarDeviation = 105,
        
        /// <remarks/>
        ManualexProForce_Thumb = 106,
        
        /// <remarks/>
        ActiveLifeCamera = 107,
        
        /// <remarks/>
        FreeSBIONG_Ng_Android = 108,
        
        /// <remarks/>
        Special = 100,
        
        /// <remarks/>
        Unknown = 9999,
        /// <summary>
        /// From here members have no explicit value, so each takes one more than the member before
        /// it: Unknown is 9999, so AlphaPlatform is 10000 and Altia 10001. Special = 100 above is
        /// out of numeric order, but only the member just before this block, Unknown, sets where
        /// the count starts.
        /// </summary>
        AlphaPlatform,
        Altia,
        ArmTrainer,
        Cycloid,
        Device,
        Gestures,
        Haptech,
        /// <summary>
        /// Hmd is 10007 only because of its position; inserting a name anywhere above it in this
        /// block shifts it and every later member up by one.
        /// </summary>
        Hmd,
        Kinect,
        Kinect1,
        Kinect1Control,
        Kinect2,
        Kinect2Control,
        Lokabrain,
        /// <summary>
        /// This ManualexProAngle is 10014 and is a separate value from the explicit
        /// ManualexProAngle_ members numbered 84 through 94.
        /// </summary>
        ManualexProAngle,
        NoDevice,
        /// <summary>
        /// NotSpecified is 10016, not 0; default(HardwareType) is 0, which no member here names, so
        /// an unset value prints as the number 0.
        /// </summary>
        NotSpecified,
        Other,
        Sensory,
        /// <summary>
        /// Sigma (10019) and SigmaPlatform (12) are different values, as are AlphaPlatform (10000)
        /// and AlfaPlatform (11); code that matches by value treats each pair as unrelated.
        /// </summary>
        Sigma,
        Simulator,
        Spacecraft,
        Stu,
        Trademill,
        Triune,
        UH,
        VRUsb,
        VirtualRealityDevice,
        /// <summary>
        /// kMultitest ends the enum at 10028; a member added after it without a value would take
        /// 10029.
        /// </summary>
        kMultitest,
    }
}
