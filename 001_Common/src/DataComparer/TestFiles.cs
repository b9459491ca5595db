using System;

namespace Evvanor.Common.DataComparer
{
    /// <summary>
    /// The files a recorded test run consists of, as flags of what a test compares or needs.
    /// </summary>
    [Flags]
    public enum TestFiles
    {
        None = 0,
        Controller = 1,
        Statistics = 2,
        Statistic = Statistics,
        Scene = 4,
        Image = 8,
        ImageDiff = 16,
        Device = 32,
        DeviceData = 64,
        VrDeviceData = 128,
        Recording = 256,
    }
}
