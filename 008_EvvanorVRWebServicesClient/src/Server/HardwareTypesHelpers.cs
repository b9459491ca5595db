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

        /// <summary>
        /// Whether the device can be zeroed again during a task (the platforms and the angle and force sensors).
        /// </summary>
        public static bool IsResetAvailable(this HardwareType hardwareType)
        {
            var name = hardwareType.ToString();
            return name.Contains("Platform") || name.Contains("Angle") || name.Contains("Force") || name.StartsWith("Cubito") || name.StartsWith("CarpiMini");
        }
    }
}
