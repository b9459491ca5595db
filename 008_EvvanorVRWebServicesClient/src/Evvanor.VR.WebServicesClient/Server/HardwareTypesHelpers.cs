namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// Rules that hang on the kind of hardware.
    /// </summary>
    public static class HardwareTypesHelpers
    {
        /// <summary>
        /// Whether the device follows the whole body, so that a control mode moving both limbs is better on it
        /// than one for the left or the right limb alone (the body-tracking cameras).
        /// </summary>
        public static bool IsBetterForBothLimbsThanOne(HardwareType hardwareType)
        {
            switch (hardwareType)
            {
                case HardwareType.KinectOne:
                case HardwareType.WebCam:
                case HardwareType.Kinect4A:
                case HardwareType.Zed:
                case HardwareType.WebcamPose:
                    return true;
                default:
                    return false;
            }
        }
    }
}
