/*
 * Converts between MeasureInRuntimeOptions and the text kept in a parameter's time attribute, in
 * both directions.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers
{
    public static class MeasureInRuntimeHelpers
    {
        /// <summary>
        /// Manual is written as positive infinity formatted with the invariant culture, and the
        /// reader parses it back with the same culture. Options not listed here give an empty
        /// string.
        /// </summary>
        public static string GetMeasureInRuntimeString(this MeasureInRuntimeOptions measureInRuntimeOption)
        {
            switch (measureInRuntimeOption)
            {
                case MeasureInRuntimeOptions.s10:
                    return "10";
                case MeasureInRuntimeOptions.s15:
                    return "15";
                case MeasureInRuntimeOptions.manual:
                    return double.PositiveInfinity
                        .ToString(CultureInfo.InvariantCulture);
                default:
                    return string.Empty;
            }
        }

        public static MeasureInRuntimeOptions ExtractMeasureInRuntimeOption(XElement xParam)
        {
            string value = xParam.Attribute("time").Value;

            switch (value)
            {
                case "10":
                    return MeasureInRuntimeOptions.s10;
                case "15":
                    return MeasureInRuntimeOptions.s15;
                default:
                    if (Convert.ToDouble(value, CultureInfo.InvariantCulture) == double.PositiveInfinity)
                    {
                        return MeasureInRuntimeOptions.manual;
                    }
                    break;
            }

            throw new ArgumentException();
        }
    }
}
