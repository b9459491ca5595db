/*
 * Cloneable contract exposing primary and secondary int bounds, an equality check and steps on the
 * secondary values.
 */
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public interface IParamRangeRobot : System.ICloneable
    {
        int MinRangeValue { get; }
        int MaxRangeValue { get; }
        int MinSecondaryValue { get; }
        int MaxSecondaryValue { get; }
        /// <summary>
        /// Writes into a parent element that the caller supplies instead of returning a new
        /// element.
        /// </summary>
        void FillSerialized(XElement xParent);

        bool IsParamEqual(IParamRangeRobot paramRangeRobot);

        void AddToSecondary();
        void SubtractFromSecondary();
    }
}
