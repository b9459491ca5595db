/*
 * Holds one angular range-of-movement parameter for a device: a start and end angle, an effective
 * sub-range inside them, a direction flag and a flag for measuring the effective range at runtime.
 * Limits, minimum gaps, drawing offsets, rotation sense and the icon are picked by switching on
 * Parent.HardwareType, with fixed defaults when Parent is null, so Parent should be assigned
 * before angles are set. The StartAngle setter is the only setter that clamps: it keeps the start
 * a minimum distance from EndAngle and pulls the effective angles along with it, which is why
 * callers set the direction and EndAngle before StartAngle. Initialize reads the Start and End
 * elements of an XML node, Serialize writes the same shape back, and the static hash helpers
 * flatten such XML into a string. Setters raise change notifications for the computed view
 * properties that depend on them, so listeners re-read those values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    /// <summary>
    /// Parameter for serializing machine range
    /// </summary>
    public class ParamMachineRange : BaseParam, IRangePercentageExable
    {
        /// <summary>
        /// Control mode id compared with Parent.ControlModeId for the finger flexion/extension
        /// hardware; a match turns the drawing offset from +90 to -90, makes the hardware render
        /// clockwise and selects the right-hand finger icon.
        /// </summary>
        private const int FingersExtensionAndFlexionControlModeId = 234;

        /// <summary>
        /// True when StartAngle is the numerically lower end and EndAngle the higher one; it
        /// decides which way the StartAngle setter clamps and which entry of each limit table
        /// applies.
        /// </summary>
        private bool _isWorkingFromLowerToBiggerAngle;
        /// <summary>
        /// Backing value for StartAngle; written only inside the StartAngle setter, after the
        /// requested value has been clamped against EndAngle.
        /// </summary>
        private int _startAngle;
        /// <summary>
        /// Backing value for EndAngle; stored exactly as assigned, with no clamping against the
        /// hardware limits.
        /// </summary>
        private int _endAngle;
        /// <summary>
        /// Effective start angle; its setter stores any value, and it is only derived from other
        /// angles when StartAngle is set or the direction is changed.
        /// </summary>
        private int _effectiveStartAngle;
        /// <summary>
        /// Effective end angle; like the effective start, it is only recalculated by the StartAngle
        /// setter, ChangeMovementDirection and Initialize.
        /// </summary>
        private int _effectiveEndAngle;
        /// <summary>
        /// When true, Serialize writes empty m attributes instead of the effective angles, and the
        /// tile texts and effective views show a question mark or the full range instead.
        /// </summary>
        private bool _measureInRuntime;
        /// <summary>
        /// Runtime measuring option; written into the time attribute by Serialize and compared by
        /// IsParamEqual only when MeasureInRuntime is true.
        /// </summary>
        private MeasureInRuntimeOptions _measureInRuntimeOption;

        /// <summary>
        /// this method is used for generating or comparing xml parameter with a hash
        /// this method exends this class so that it can be used for all one param parameters (so all that have name param !!!_ etc)
        /// </summary>
        /// <param name="xelem">xml parameter</param>
        /// <returns>string</returns>
        public static string GetStringForHashEvaluationForSingleParam(System.Xml.Linq.XElement xelem)
        {
            // Builds a hash input string by recursion: an element with children contributes the
            // concatenation of what its child elements produce, and a leaf contributes its own
            // name, value and m attribute. For the shape Serialize writes, and if Start is
            // returned before End, the result looks like "Start=-30m-10;End=60m40;".
            string sHash = string.Empty;
            // Elements() only sees direct child elements, so attributes on the element itself,
            // such as IsShared and time, never reach the string.
            if (xelem.Elements().Any())
            {
                // The sequence of children, and so the order of the parts in the result, is
                // whatever BaseParam.OrderParamsForHashEvaluation returns.
                foreach (var p in BaseParam.OrderParamsForHashEvaluation(xelem))
                {
                    // Each child's part is appended in turn; a child that has children of its own
                    // recurses through this same method.
                    sHash += GetStringForHashEvaluationForSingleParam(p);
                }
            }
            else
            {
                // A leaf must carry an m attribute, because RepresentParamForHashEvaluation reads
                // its value without a null check.
                return RepresentParamForHashEvaluation(xelem);
            }
            // An element whose ordered children yield no parts returns the empty string.
            return sHash;
        }

        /// <summary>
        /// Creates a range with all angles at 0, both flags false and no Parent; until Parent is
        /// assigned, the hardware-dependent getters use their null defaults, for example limits of
        /// 0 and minimum gaps of 20.
        /// </summary>
        public ParamMachineRange()
        {
        }

        /// <summary>
        /// Tile Size of this model in Parameters page.
        /// </summary>
        public override ParamTileSize TileSize
        {
            // Fixed tile size; it does not vary with the hardware type.
            get { return ParamTileSize.Width2Height2; }
        }

        /// <summary>
        /// Type of param
        /// </summary>
        public override ParamTypes Type
        {
            // Fixed parameter type; it does not vary with the hardware type.
            get { return ParamTypes.MachineRange; }
        }

        /// <summary>
        /// Tick step for the start-angle slider: 15 for the ManualexPro angle hardware types, 10
        /// for every other type and when Parent is null.
        /// </summary>
        public int StartAngleTick
        {
            get
            {
                // Without a Parent there is no hardware type to switch on, so the default step of
                // 10 is returned.
                if (this.Parent == null) return 10;
                switch (Parent.HardwareType)
                {
                    case Server.HardwareType.Cubito_SagittalPlaneLeft:
                    case Server.HardwareType.Cubito_SagittalPlaneRight:
                    case Server.HardwareType.Cubito_FrontalPlaneLeft:
                    case Server.HardwareType.Cubito_FrontalPlaneRight:
                    case Server.HardwareType.Cubito_RollLeft:
                    case Server.HardwareType.Cubito_RollRight:
                    case Server.HardwareType.VectisMini_Left:
                    case Server.HardwareType.VectisMini_Right:
                    case Server.HardwareType.VectisAngle_Left:
                    case Server.HardwareType.VectisAngle_Right:
                    case Server.HardwareType.JupiterAngle:
                    case Server.HardwareType.VentriAngle:
                    case Server.HardwareType.VentriForce:
                    case Server.HardwareType.VectisV2Angle_Left:
                    case Server.HardwareType.VectisV2Angle_Right:
                    case Server.HardwareType.VectisLegsAngle_Left:
                    case Server.HardwareType.VectisLegsAngle_Right:
                    case Server.HardwareType.VectisMiniV2Angle_Left:
                    case Server.HardwareType.VectisMiniV2Angle_Right:
                        return 10;
                    case Server.HardwareType.ManualexProAngle_FingerFlexionExtension:
                    case Server.HardwareType.ManualexProAngle_FlexionExtension_Left:
                    case Server.HardwareType.ManualexProAngle_FlexionExtension_Right:
                    case Server.HardwareType.ManualexProAngle_PronationSupination_Left:
                    case Server.HardwareType.ManualexProAngle_PronationSupination_Right:
                    case Server.HardwareType.ManualexProAngle_RadialUlnarDeviation:
                        return 15;
                    default:
                        return 10;
                }
            }
        }

        /// <summary>
        /// Gets or sets EffectiveStartAngle of range of movement.
        /// </summary>
        public int EffectiveStartAngle
        {
            get
            {
                return _effectiveStartAngle;
            }
            set
            {
                // Stored as given with no range check, so a direct assignment can place the
                // effective start anywhere, even outside StartAngle and EndAngle.
                this._effectiveStartAngle = value;
                // Notifies the view properties derived from the effective angles, including
                // ArrowRotation, which uses the width of the effective range.
                this.RaisePropertyChanged("StartAngleView");
                this.RaisePropertyChanged("EndAngleView");
                this.RaisePropertyChanged("StartAngle");
                this.RaisePropertyChanged("EffectiveStartAngle");
                this.RaisePropertyChanged("EffectiveEndAngle");
                this.RaisePropertyChanged("EffectiveStartAngleView");
                this.RaisePropertyChanged("EffectiveEndAngleView");
                this.RaisePropertyChanged("ArrowRotation");
            }
        }

        /// <summary>
        /// Gets or sets EffectiveEndAngle of range of movement.
        /// </summary>
        public int EffectiveEndAngle
        {
            get
            {
                return _effectiveEndAngle;
            }
            set
            {
                // Stored as given; this setter raises the same list of notifications as
                // EffectiveStartAngle, so changing either bound refreshes both effective views and
                // the arrow.
                this._effectiveEndAngle = value;
                this.RaisePropertyChanged("StartAngleView");
                this.RaisePropertyChanged("EndAngleView");
                this.RaisePropertyChanged("StartAngle");
                this.RaisePropertyChanged("EffectiveStartAngle");
                this.RaisePropertyChanged("EffectiveEndAngle");
                this.RaisePropertyChanged("EffectiveStartAngleView");
                this.RaisePropertyChanged("EffectiveEndAngleView");
                this.RaisePropertyChanged("ArrowRotation");
            }
        }

        /// <summary>
        /// End of angle for slider in E2 protocol view
        /// </summary>
        public int EndAngleForSlider
        {
            get
            {
                // With _ticksInterval at 1 this is StartAngle + (EndAngle - StartAngle), which
                // equals EndAngle; for example start -30 and end 60 give -30 + 90 = 60.
                return StartAngle + (EndAngle - StartAngle) / _ticksInterval;
            }
        }

        /// <summary>
        /// Return string which represents EffectiveStartAngle for tile
        /// in this model in Parameters page.
        /// </summary>
        public string EffectiveStartAngleForTile
        {
            // When runtime measuring is on, a question mark is shown instead of the stored
            // effective start; otherwise the number gets a degree sign, e.g. "-30°".
            get { return (this.MeasureInRuntime) ? "?" : (EffectiveStartAngle.ToString() + "°"); }
        }

        /// <summary>
        /// Return string which represents EffectiveEndAngle for tile
        /// in this model in Parameters page.
        /// </summary>
        public string EffectiveEndAngleForTile
        {
            // Same rule as EffectiveStartAngleForTile, applied to the effective end.
            get { return (this.MeasureInRuntime) ? "?" : (EffectiveEndAngle.ToString() + "°"); }
        }

        /// <summary>
        /// Divisor applied to angle differences in EndAngleForSlider and the StartAngle setter; at
        /// 1 those divisions leave the values unchanged.
        /// </summary>
        private const int _ticksInterval = 1;

        /// <summary>
        /// Gets or sets StartAngle of range of movement.
        /// </summary>
        public int StartAngle
        {
            get
            {
                return _startAngle;
            }
            set
            {
                // The calculation below works from the effective angles and the end angle as they
                // were before this assignment.
                int effectiveStartAngle = EffectiveStartAngle;
                int effectiveEndAngle = EffectiveEndAngle;
                int endAngle = EndAngle;

                int newStartAngle;

                // Clamp the requested start so it stays at least MinAngleDifference before
                // EndAngle in the working direction. Example, lower-to-bigger with EndAngle 60 and
                // a gap of 20: a value of 50 fails 50 + 20 <= 60 and becomes 40, while 30 is kept.
                if (IsWorkingFromLowerToBiggerAngle && value + MinAngleDifference > endAngle)
                {
                    newStartAngle = endAngle - MinAngleDifference;
                }
                else if (!IsWorkingFromLowerToBiggerAngle && value - MinAngleDifference < endAngle)
                {
                    // In the bigger-to-lower direction the start must sit at least the gap above
                    // EndAngle: with EndAngle -30 and a gap of 20, a value of -20 becomes -10.
                    newStartAngle = endAngle + MinAngleDifference;
                }
                else
                {
                    // The requested value already respects the gap and is used unchanged.
                    newStartAngle = value;
                }

                // With _ticksInterval at 1 these sums reduce to simple values: endAngleDifference
                // equals the old effective start and newEndAngle equals the old effective end.
                int newStartAngleDifference = effectiveStartAngle - newStartAngle;
                int endAngleDifference = newStartAngle + newStartAngleDifference / _ticksInterval;
                int effectiveEndAngleDifference = effectiveEndAngle - newStartAngle;
                int newEndAngle = newStartAngle + effectiveEndAngleDifference / _ticksInterval;

                // The effective start is pulled to the new start when it would lie before it in
                // the working direction, and kept otherwise. Example, lower-to-bigger with new
                // start 40: an old effective start of 10 becomes 40, while 50 stays 50.
                int newEffectiveStartAngle = (IsWorkingFromLowerToBiggerAngle && endAngleDifference < newStartAngle || !IsWorkingFromLowerToBiggerAngle && endAngleDifference > newStartAngle)
                                             ? newStartAngle
                                             : endAngleDifference;
                // The effective end begins as the old effective end and is only moved by the gap
                // checks below.
                int newEffectiveEndAngle = newEndAngle;

                // Keep at least MinSliderDifference between the effective bounds by moving the
                // end. Continuing the example: effective start 40 and old effective end 30 fail 40
                // <= 30 - 20, so the end becomes 40 + 20 = 60.
                if (IsWorkingFromLowerToBiggerAngle && newEffectiveStartAngle > newEffectiveEndAngle - MinSliderDifference)
                {
                    newEffectiveEndAngle =
                        newEffectiveStartAngle + MinSliderDifference;

                }
                else if (!IsWorkingFromLowerToBiggerAngle && newEffectiveStartAngle < newEffectiveEndAngle + MinSliderDifference)
                {
                    // Bigger-to-lower mirror of the check above: with effective start 50 and a gap
                    // of 20, any old effective end above 30 is replaced by 30.
                    newEffectiveEndAngle =
                        newEffectiveStartAngle - MinSliderDifference;
                }

                // The backing field is written before the effective setters run, so the
                // notifications they raise already see the new start.
                this._startAngle = newStartAngle;
                // The effective values go through their setters rather than the fields, so their
                // own notifications fire as well.
                EffectiveStartAngle = newEffectiveStartAngle;
                EffectiveEndAngle = newEffectiveEndAngle;

                // dummy properties for update of all propertiesp
                this.RaisePropertyChanged("StartAngle");
                this.RaisePropertyChanged("StartAngleView");
                this.RaisePropertyChanged("EndAngleView");
                this.RaisePropertyChanged("EffectiveStartAngle");
                this.RaisePropertyChanged("EffectiveEndAngle");
                this.RaisePropertyChanged("EffectiveStartAngleView");
                this.RaisePropertyChanged("EffectiveEndAngleView");
                // EndAngleForSlider reads StartAngle, so it is refreshed here even though its
                // value reduces to EndAngle.
                this.RaisePropertyChanged("EndAngleForSlider");
            }
        }

        /// <summary>
        /// Min angle for slider in range of movement view.
        /// </summary>
        public int MinimumAngleForSlider
        {
            // Returns the numerically lower slider bound: MinimumStartAngle in the lower-to-bigger
            // direction, otherwise MaximumEndAngle; for VectisAngle this is -30 in both
            // directions.
            get { return IsWorkingFromLowerToBiggerAngle ? MinimumStartAngle : MaximumEndAngle; }
        }

        /// <summary>
        /// Max angle for slider in range of movement view.
        /// </summary>
        public int MaximumAngleForSlider
        {
            // Returns the higher slider bound by the same choice; for VectisAngle this is 180 in
            // both directions.
            get { return IsWorkingFromLowerToBiggerAngle ? MaximumEndAngle : MinimumStartAngle; }
        }

        /// <summary>
        /// Gets minimal start angle of angle movement depending on hardware type.
        /// </summary>
        public int MinimumStartAngle
        {
            get
            {
                // Parent null yields 0 here and in MaximumEndAngle, so both limits collapse to the
                // same value.
                if (this.Parent == null) return 0;

                // Each hardware case returns the start-side limit for the current direction, and
                // MaximumEndAngle swaps the numbers when the direction flips, e.g. Cubito frontal
                // plane runs -30 to 60 lower-to-bigger and 60 to -30 reversed.
                switch (Parent.HardwareType)
                {
                    case Server.HardwareType.Cubito_FrontalPlaneLeft:
                    case Server.HardwareType.Cubito_FrontalPlaneRight:
                        return (IsWorkingFromLowerToBiggerAngle) ? -30 : 60;
                    case Server.HardwareType.Cubito_RollLeft:
                    case Server.HardwareType.Cubito_RollRight:
                        return (IsWorkingFromLowerToBiggerAngle) ? -90 : 90;
                    case Server.HardwareType.Cubito_SagittalPlaneLeft:
                    case Server.HardwareType.Cubito_SagittalPlaneRight:
                        return (IsWorkingFromLowerToBiggerAngle) ? -70 : 70;
                    case Server.HardwareType.VectisMini_Left:
                    case Server.HardwareType.VectisMini_Right:
                    case Server.HardwareType.VectisMiniV2Angle_Left:
                    case Server.HardwareType.VectisMiniV2Angle_Right:
                        return (IsWorkingFromLowerToBiggerAngle) ? -80 : 80;
                    case Server.HardwareType.VectisAngle_Left:
                    case Server.HardwareType.VectisAngle_Right:
                    case Server.HardwareType.VectisV2Angle_Left:
                    case Server.HardwareType.VectisV2Angle_Right:
                        return (IsWorkingFromLowerToBiggerAngle) ? -30 : 180;
                    case Server.HardwareType.VectisLegsAngle_Left:
                    case Server.HardwareType.VectisLegsAngle_Right:
                        return (IsWorkingFromLowerToBiggerAngle) ? 0 : 60;
                    case Server.HardwareType.JupiterAngle:
                        return (IsWorkingFromLowerToBiggerAngle) ? 0 : 90;
                    case Server.HardwareType.VentriAngle:
                    case Server.HardwareType.VentriForce:
                        // Ventri types ignore the direction flag and report 70 here and 180 as the
                        // end limit.
                        return 70;
                    case Server.HardwareType.ManualexProAngle_FingerFlexionExtension:
                    case Server.HardwareType.ManualexProAngle_FlexionExtension_Left:
                    case Server.HardwareType.ManualexProAngle_FlexionExtension_Right:
                    case Server.HardwareType.ManualexProAngle_PronationSupination_Left:
                    case Server.HardwareType.ManualexProAngle_PronationSupination_Right:
                    case Server.HardwareType.ManualexProAngle_RadialUlnarDeviation:
                        return (IsWorkingFromLowerToBiggerAngle) ? -90 : 90;
                }

                // Hardware types without a case, such as VectisForce_Left, fall through to 360.
                return 360;
            }
        }

        /// <summary>
        /// Gets maximal end angle of angle movement depending on hardware type.
        /// </summary>
        public int MaximumEndAngle
        {
            get
            {
                // Same null default of 0 as MinimumStartAngle.
                if (this.Parent == null) return 0;

                // End-side limit per hardware type; Initialize and ChangeMovementDirection assign
                // this value to EndAngle, so it decides the stored end angle after either call.
                switch (Parent.HardwareType)
                {
                    case Server.HardwareType.Cubito_FrontalPlaneLeft:
                    case Server.HardwareType.Cubito_FrontalPlaneRight:
                        return (IsWorkingFromLowerToBiggerAngle) ? 60 : -30;
                    case Server.HardwareType.Cubito_RollLeft:
                    case Server.HardwareType.Cubito_RollRight:
                        return (IsWorkingFromLowerToBiggerAngle) ? 90 : -90;
                    case Server.HardwareType.Cubito_SagittalPlaneLeft:
                    case Server.HardwareType.Cubito_SagittalPlaneRight:
                        return (IsWorkingFromLowerToBiggerAngle) ? 70 : -70;
                    case Server.HardwareType.VectisMini_Left:
                    case Server.HardwareType.VectisMini_Right:
                    case Server.HardwareType.VectisMiniV2Angle_Left:
                    case Server.HardwareType.VectisMiniV2Angle_Right:
                        return (IsWorkingFromLowerToBiggerAngle) ? 80 : -80;
                    case Server.HardwareType.VectisAngle_Left:
                    case Server.HardwareType.VectisAngle_Right:
                    case Server.HardwareType.VectisV2Angle_Left:
                    case Server.HardwareType.VectisV2Angle_Right:
                        return (IsWorkingFromLowerToBiggerAngle) ? 180 : -30;
                    case Server.HardwareType.VectisLegsAngle_Left:
                    case Server.HardwareType.VectisLegsAngle_Right:
                        return (IsWorkingFromLowerToBiggerAngle) ? 60 : 0;
                    case Server.HardwareType.JupiterAngle:
                        return (IsWorkingFromLowerToBiggerAngle) ? 90 : 0;
                    case Server.HardwareType.VentriAngle:
                    case Server.HardwareType.VentriForce:
                        return 180;
                    case Server.HardwareType.ManualexProAngle_FingerFlexionExtension:
                    case Server.HardwareType.ManualexProAngle_FlexionExtension_Left:
                    case Server.HardwareType.ManualexProAngle_FlexionExtension_Right:
                    case Server.HardwareType.ManualexProAngle_PronationSupination_Left:
                    case Server.HardwareType.ManualexProAngle_PronationSupination_Right:
                    case Server.HardwareType.ManualexProAngle_RadialUlnarDeviation:
                        return (IsWorkingFromLowerToBiggerAngle) ? 90 : -90;
                }

                // Hardware types without a case get 360, the same as MinimumStartAngle.
                return 360;
            }
        }

        /// <summary>
        /// Gets or sets endangle of range of movement.
        /// </summary>
        public int EndAngle
        {
            get
            {
                return this._endAngle;
            }
            set
            {
                // Stored without clamping and without re-checking the start, so callers set
                // StartAngle afterwards when the gap must hold, as Initialize,
                // ChangeMovementDirection, AssignParamValues and Clone do.
                this._endAngle = value;
                // Notifies the view, limit, direction and slider properties; several of these
                // depend only on Parent and the direction but are refreshed here as well.
                this.RaisePropertyChanged("EndAngle");
                this.RaisePropertyChanged("StartAngleView");
                this.RaisePropertyChanged("EndAngleView");
                this.RaisePropertyChanged("ArrowRotation");
                this.RaisePropertyChanged("IsArrowPointingUp");
                this.RaisePropertyChanged("MinimumStartAngle");
                this.RaisePropertyChanged("MaximumEndAngle");
                this.RaisePropertyChanged("IsWorkingFromLowerToBiggerAngle");
                this.RaisePropertyChanged("MinimumAngleForSlider");
                this.RaisePropertyChanged("MaximumAngleForSlider");
                this.RaisePropertyChanged("EffectiveStartAngle");
                this.RaisePropertyChanged("EffectiveEndAngle");
                this.RaisePropertyChanged("EffectiveStartAngleView");
                this.RaisePropertyChanged("EffectiveEndAngleView");
            }
        }

        /// <summary>
        /// Gets actual start angle for drawing in range view.
        /// </summary>
        public int StartAngleView
        {
            get
            {
                // Without a Parent no drawing offset is known, so the arc starts at 0.
                if (Parent == null) return 0;

                // Counter-clockwise hardware negates both angles so the arc is drawn mirrored, and
                // the smaller of the two becomes the drawn starting edge. Example:
                // Cubito_SagittalPlaneLeft, which is counter-clockwise, with start -70 and end 70
                // gives 70 and -70, minimum -70, plus 90 = 20.
                int virtualStartAngle = StartAngle * (ShouldBeRenderedClockwise ? 1 : -1);
                int virtualEndAngle = EndAngle * (ShouldBeRenderedClockwise ? 1 : -1);
                int startAngle = Math.Min(virtualStartAngle, virtualEndAngle);

                // Per-hardware rotation of the arc: 0, +90, -90, +180 or -180 degrees added to the
                // drawn starting edge.
                switch (Parent.HardwareType)
                {
                    case Server.HardwareType.Cubito_RollLeft:
                    case Server.HardwareType.Cubito_RollRight:
                    case Server.HardwareType.VectisMini_Left:
                    case Server.HardwareType.VectisMini_Right:
                    case Server.HardwareType.VectisMiniV2Angle_Left:
                    case Server.HardwareType.VectisMiniV2Angle_Right:
                    case Server.HardwareType.ManualexProAngle_PronationSupination_Left:
                    case Server.HardwareType.ManualexProAngle_PronationSupination_Right:
                        return startAngle;
                    case Server.HardwareType.Cubito_SagittalPlaneLeft:
                    case Server.HardwareType.Cubito_FrontalPlaneLeft:
                    case Server.HardwareType.JupiterAngle:
                    case Server.HardwareType.ManualexProAngle_FlexionExtension_Left:
                    case Server.HardwareType.ManualexProAngle_RadialUlnarDeviation:
                        return startAngle + 90;
                    case Server.HardwareType.Cubito_SagittalPlaneRight:
                    case Server.HardwareType.Cubito_FrontalPlaneRight:
                    case Server.HardwareType.VentriAngle:
                    case Server.HardwareType.VentriForce:
                    case Server.HardwareType.ManualexProAngle_FlexionExtension_Right:
                        return startAngle - 90;
                    case Server.HardwareType.VectisAngle_Right:
                    case Server.HardwareType.VectisV2Angle_Right:
                    case Server.HardwareType.VectisLegsAngle_Right:
                        return startAngle + 180;
                    case Server.HardwareType.VectisAngle_Left:
                    case Server.HardwareType.VectisV2Angle_Left:
                    case Server.HardwareType.VectisLegsAngle_Left:
                        return startAngle - 180;
                    case Server.HardwareType.ManualexProAngle_FingerFlexionExtension:
                        // For finger flexion/extension the offset is +90 unless the control mode
                        // equals FingersExtensionAndFlexionControlModeId, in which case it is -90.
                        return startAngle + 90 * (Parent.ControlModeId != FingersExtensionAndFlexionControlModeId ? 1 : -1);
                }

                // Hardware types without a case draw from 0 regardless of the stored angles.
                return 0;
            }
        }

        /// <summary>
        /// Gets actual effective start angle for drawing in range view.
        /// </summary>
        public int EffectiveStartAngleView
        {
            get
            {
                // While measuring at runtime the effective arc is drawn as the whole range, so it
                // starts where the range starts.
                if (MeasureInRuntime) return StartAngleView;

                // Adds how far the effective bound nearest the drawn edge lies from it: clockwise
                // lower-to-bigger uses EffectiveStartAngle - StartAngle, clockwise reversed uses
                // EffectiveEndAngle - EndAngle because EndAngle is then the smaller angle, and
                // counter-clockwise negates the offset measured from the larger angle. Example:
                // Cubito_SagittalPlaneRight, start -70, end 70, effective -30 to 50:
                // StartAngleView is -160, so this gives -160 + 40 = -120.
                return StartAngleView + (ShouldBeRenderedClockwise ? (IsWorkingFromLowerToBiggerAngle ? EffectiveStartAngle - StartAngle : EffectiveEndAngle - EndAngle) : (!IsWorkingFromLowerToBiggerAngle ? -(EffectiveStartAngle - StartAngle) : -(EffectiveEndAngle - EndAngle)));

            }
        }

        /// <summary>
        /// Gets actual end angle for drawing in range view.
        /// </summary>
        public int EndAngleView
        {
            get
            {
                // The drawn end is the drawn start plus the unsigned sweep; in the example above
                // -160 + |70 - (-70)| = -20.
                return StartAngleView + Math.Abs(EndAngle - StartAngle);
            }
        }

        /// <summary>
        /// Gets actual effective end angle for drawing in range view.
        /// </summary>
        public int EffectiveEndAngleView
        {
            get
            {
                // Runtime measuring draws the full range, so the effective arc ends at
                // EndAngleView.
                if (MeasureInRuntime) return EndAngleView;

                // Same choice as EffectiveStartAngleView for the far effective bound, measured
                // from the same base angle; in the Cubito_SagittalPlaneRight example the effective
                // end 50 lies 120 past the start -70, so the result is -160 + 120 = -40.
                return StartAngleView + (ShouldBeRenderedClockwise ? (IsWorkingFromLowerToBiggerAngle ? EffectiveEndAngle - StartAngle : EffectiveStartAngle - EndAngle) : (!IsWorkingFromLowerToBiggerAngle ? -(EffectiveEndAngle - StartAngle) : -(EffectiveStartAngle - EndAngle)));
            }
        }

        /// <summary>
        /// Gets angle by which has to be rotated range arrow for current machine range test.
        /// </summary>
        public int ArrowRotation
        {
            get
            {
                // At runtime the arrow is centred on the full range: drawn start plus half the
                // unsigned sweep, minus 90.
                if (MeasureInRuntime) return EffectiveStartAngleView + (Math.Abs(EndAngle - StartAngle)) / 2 - 90;
                // Otherwise it is centred on the effective arc; the example above gives -120 + 80
                // / 2 - 90 = -170. Integer division drops the half degree when the width is odd.
                return EffectiveStartAngleView + (Math.Abs(EffectiveEndAngle - EffectiveStartAngle) / 2) - 90;
            }
        }

        /// <summary>
        /// Gets flag if range arrow is pointing up.
        /// </summary>
        public bool IsArrowPointingUp
        {
            // True when the working direction and the rotation sense agree, for example
            // lower-to-bigger on clockwise hardware or bigger-to-lower on counter-clockwise
            // hardware.
            get { return (this.IsWorkingFromLowerToBiggerAngle == this.ShouldBeRenderedClockwise); }
        }

        /// <summary>
        /// Builds an absolute path to a PNG icon chosen by hardware type; force devices and types
        /// without a case keep the file name "0".
        /// </summary>
        public string LogoPath
        {
            get
            {
                // Without a Parent the result is an empty string rather than a path.
                if (Parent == null) return "";

                string imgName = "0";
                switch (Parent.HardwareType)
                {
                    case Server.HardwareType.ManualexProAngle_Jar:
                    case Server.HardwareType.ManualexProAngle_GripStraight:
                    case Server.HardwareType.ManualexProAngle_GripScissors:
                    case Server.HardwareType.ManualexProAngle_FlexionExtensionStick:
                    case Server.HardwareType.VectisV2Force_Right:
                    case Server.HardwareType.VectisV2Force_Left:
                    case Server.HardwareType.Telko:
                    case Server.HardwareType.IStander:
                    case Server.HardwareType.ActiveLife:
                    case Server.HardwareType.JupiterForce:
                    case Server.HardwareType.VectisForce_Left:
                    case Server.HardwareType.VectisForce_Right:
                    case Server.HardwareType.VectisLegsForce_Left:
                    case Server.HardwareType.VectisLegsForce_Right:
                        break;
                    case Server.HardwareType.Cubito_FrontalPlaneLeft:
                    case Server.HardwareType.ManualexProAngle_RadialUlnarDeviation:
                        imgName = "HandFrontalLeft";
                        break;
                    case Server.HardwareType.Cubito_FrontalPlaneRight:
                        imgName = "HandFrontalRight";
                        break;
                    case Server.HardwareType.Cubito_RollLeft:
                    case Server.HardwareType.ManualexProAngle_PronationSupination_Left:
                        imgName = "HandRollLeft";
                        break;
                    case Server.HardwareType.Cubito_RollRight:
                    case Server.HardwareType.ManualexProAngle_PronationSupination_Right:
                        imgName = "HandRollRight";
                        break;
                    case Server.HardwareType.Cubito_SagittalPlaneLeft:
                    case Server.HardwareType.ManualexProAngle_FlexionExtension_Left:
                        imgName = "HandSaggitalLeft";
                        break;
                    case Server.HardwareType.Cubito_SagittalPlaneRight:
                    case Server.HardwareType.ManualexProAngle_FlexionExtension_Right:
                        imgName = "HandSaggitalRight";
                        break;
                    case Server.HardwareType.ManualexProAngle_FingerFlexionExtension:
                        // The finger hardware picks its icon side from the control mode, with the
                        // same test that flips its drawing offset and rotation sense.
                        imgName = Parent.ControlModeId == FingersExtensionAndFlexionControlModeId ? "FingersSagittalRight" : "FingersSagittalLeft";
                        break;
                    case Server.HardwareType.VectisMini_Left:
                    case Server.HardwareType.VectisMiniV2Angle_Left:
                        imgName = "ArmLeft";
                        break;
                    case Server.HardwareType.VectisMini_Right:
                    case Server.HardwareType.VectisMiniV2Angle_Right:
                        imgName = "ArmRight";
                        break;
                    case Server.HardwareType.VectisAngle_Left:
                    case Server.HardwareType.VectisV2Angle_Left:
                        imgName = "FullHandLeftSide";
                        break;
                    case Server.HardwareType.VectisAngle_Right:
                    case Server.HardwareType.VectisV2Angle_Right:
                        imgName = "FullHandRightSide";
                        break;
                    case Server.HardwareType.VectisLegsAngle_Left:
                        imgName = "LegLeft";
                        break;
                    case Server.HardwareType.VectisLegsAngle_Right:
                        imgName = "LegRight";
                        break;
                    case Server.HardwareType.JupiterAngle:
                        imgName = "Knee";
                        break;
                    case Server.HardwareType.VentriAngle:
                        imgName = "Trunk";
                        break;
                }

                // Path.GetFullPath resolves the relative folder against the process's current
                // directory, so the result depends on the working directory at the time of the
                // call.
                return System.IO.Path.GetFullPath("../../Img/Others/ParamsIcons/" + imgName + ".png");
            }
        }

        /// <summary>
        /// Rotation sense for drawing: false for the listed types and without a Parent, the
        /// control-mode test for finger flexion/extension, and true for every other hardware type.
        /// </summary>
        private bool ShouldBeRenderedClockwise
        {
            get
            {
                if (Parent == null) return false;

                switch (Parent.HardwareType)
                {
                    case Server.HardwareType.Cubito_SagittalPlaneLeft:
                    case Server.HardwareType.Cubito_FrontalPlaneLeft:
                    case Server.HardwareType.Cubito_RollLeft:
                    case Server.HardwareType.VectisMini_Left:
                    case Server.HardwareType.VectisAngle_Right:
                    case Server.HardwareType.VectisV2Angle_Right:
                    case Server.HardwareType.VectisLegsAngle_Right:
                    case Server.HardwareType.VectisMiniV2Angle_Left:
                    case Server.HardwareType.ManualexProAngle_FlexionExtension_Left:
                    case Server.HardwareType.ManualexProAngle_PronationSupination_Left:
                    case Server.HardwareType.ManualexProAngle_RadialUlnarDeviation:
                        return false;
                    case Server.HardwareType.ManualexProAngle_FingerFlexionExtension:
                        return Parent.ControlModeId == FingersExtensionAndFlexionControlModeId;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets or sets flag if start angle is minimum and end angle maximum.
        /// </summary>
        public bool IsWorkingFromLowerToBiggerAngle
        {
            get { return this._isWorkingFromLowerToBiggerAngle; }
            set
            {
                // Changing the flag alone leaves the stored angles untouched;
                // ChangeMovementDirection is the method that also resets the end and re-clamps the
                // start.
                this._isWorkingFromLowerToBiggerAngle = value;

                // The limits, slider bounds, effective views and arrow direction all read this
                // flag, so they are re-announced.
                this.RaisePropertyChanged("IsWorkingFromLowerToBiggerAngle");
                this.RaisePropertyChanged("MinimumStartAngle");
                this.RaisePropertyChanged("MaximumEndAngle");
                this.RaisePropertyChanged("MinimumAngleForSlider");
                this.RaisePropertyChanged("MaximumAngleForSlider");
                this.RaisePropertyChanged("EffectiveStartAngleView");
                this.RaisePropertyChanged("EffectiveEndAngleView");
                this.RaisePropertyChanged("IsArrowPointingUp");
            }
        }

        /// <summary>
        /// Gets flag if machine is workinkg from bigger to lower angle.
        /// </summary>
        public bool IsWorkingFromBiggerToLowerAngle
        {
            get
            {
                // Inverse of IsWorkingFromLowerToBiggerAngle; it has no setter and raises no
                // notification of its own.
                return !IsWorkingFromLowerToBiggerAngle;
            }
        }

        /// <summary>
        /// Gets or sets flag if angle is to be measured in runtime.
        /// </summary>
        public bool MeasureInRuntime
        {
            get { return this._measureInRuntime; }
            set
            {
                // Only the flag changes; the stored effective angles are kept and are shown again
                // once it is switched off.
                this._measureInRuntime = value;

                // The tile texts and effective views switch between effective and full-range
                // output on this flag, so they are refreshed.
                this.RaisePropertyChanged("MeasureInRuntime");
                this.RaisePropertyChanged("EffectiveStartAngleForTile");
                this.RaisePropertyChanged("EffectiveEndAngleForTile");
                this.RaisePropertyChanged("EffectiveStartAngleView");
                this.RaisePropertyChanged("EffectiveEndAngleView");
            }
        }

        /// <summary>
        /// Gets or sets option of measuring in runtime.
        /// </summary>
        public MeasureInRuntimeOptions MeasureInRuntimeOption
        {
            get { return this._measureInRuntimeOption; }
            set
            {
                // Stored and announced only; it affects Serialize and IsParamEqual but no computed
                // angle.
                this._measureInRuntimeOption = value;

                this.RaisePropertyChanged("MeasureInRuntimeOption");
            }
        }

        /// <summary>
        /// Gets flag if direction can be changeable.
        /// </summary>
        public bool IsDirectionChangeable
        {
            get
            {
                // Parent is read without a null check, so this needs Parent to be set; VentriAngle
                // is the one hardware type whose direction is reported as fixed.
                if (Parent.HardwareType == Server.HardwareType.VentriAngle) return false;
                return true;
            }
        }

        /// <summary>
        /// Gets min angle difference between start and end angle.
        /// </summary>
        private int MinAngleDifference
        {
            get
            {
                // Minimum distance the StartAngle setter keeps between StartAngle and EndAngle: 30
                // for the ManualexPro angle types, 20 for every other type and without a Parent.
                if (Parent == null) return 20;
                switch (Parent.HardwareType)
                {
                    case Server.HardwareType.Cubito_SagittalPlaneLeft:
                    case Server.HardwareType.Cubito_SagittalPlaneRight:
                    case Server.HardwareType.Cubito_FrontalPlaneLeft:
                    case Server.HardwareType.Cubito_FrontalPlaneRight:
                    case Server.HardwareType.Cubito_RollLeft:
                    case Server.HardwareType.Cubito_RollRight:
                    case Server.HardwareType.VectisMini_Left:
                    case Server.HardwareType.VectisMini_Right:
                    case Server.HardwareType.VectisAngle_Left:
                    case Server.HardwareType.VectisAngle_Right:
                    case Server.HardwareType.JupiterAngle:
                    case Server.HardwareType.VentriAngle:
                    case Server.HardwareType.VentriForce:
                    case Server.HardwareType.VectisV2Angle_Left:
                    case Server.HardwareType.VectisV2Angle_Right:
                    case Server.HardwareType.VectisLegsAngle_Left:
                    case Server.HardwareType.VectisLegsAngle_Right:
                    case Server.HardwareType.VectisMiniV2Angle_Left:
                    case Server.HardwareType.VectisMiniV2Angle_Right:
                        return 20;
                    case Server.HardwareType.ManualexProAngle_FingerFlexionExtension:
                    case Server.HardwareType.ManualexProAngle_FlexionExtension_Left:
                    case Server.HardwareType.ManualexProAngle_FlexionExtension_Right:
                    case Server.HardwareType.ManualexProAngle_PronationSupination_Left:
                    case Server.HardwareType.ManualexProAngle_PronationSupination_Right:
                    case Server.HardwareType.ManualexProAngle_RadialUlnarDeviation:
                        return 30;
                }

                return 20;
            }
        }

        /// <summary>
        /// Gets min slider difference between start and end angle.
        /// </summary>
        private int MinSliderDifference
        {
            get
            {
                // Minimum distance the StartAngle setter keeps between the effective bounds; its
                // table gives the same value as MinAngleDifference for each hardware type.
                if (Parent == null) return 20;
                switch (Parent.HardwareType)
                {
                    case Server.HardwareType.Cubito_SagittalPlaneLeft:
                    case Server.HardwareType.Cubito_SagittalPlaneRight:
                    case Server.HardwareType.Cubito_FrontalPlaneLeft:
                    case Server.HardwareType.Cubito_FrontalPlaneRight:
                    case Server.HardwareType.Cubito_RollLeft:
                    case Server.HardwareType.Cubito_RollRight:
                    case Server.HardwareType.VectisMini_Left:
                    case Server.HardwareType.VectisMini_Right:
                    case Server.HardwareType.VectisAngle_Left:
                    case Server.HardwareType.VectisAngle_Right:
                    case Server.HardwareType.JupiterAngle:
                    case Server.HardwareType.VentriAngle:
                    case Server.HardwareType.VentriForce:
                    case Server.HardwareType.VectisV2Angle_Left:
                    case Server.HardwareType.VectisV2Angle_Right:
                    case Server.HardwareType.VectisLegsAngle_Left:
                    case Server.HardwareType.VectisLegsAngle_Right:
                    case Server.HardwareType.VectisMiniV2Angle_Left:
                    case Server.HardwareType.VectisMiniV2Angle_Right:
                        return 20;
                    case Server.HardwareType.ManualexProAngle_FingerFlexionExtension:
                    case Server.HardwareType.ManualexProAngle_FlexionExtension_Left:
                    case Server.HardwareType.ManualexProAngle_FlexionExtension_Right:
                    case Server.HardwareType.ManualexProAngle_PronationSupination_Left:
                    case Server.HardwareType.ManualexProAngle_PronationSupination_Right:
                    case Server.HardwareType.ManualexProAngle_RadialUlnarDeviation:
                        return 30;
                }

                return 20;
            }
        }

        /// <summary>
        /// Changes movement direction for this range of movement.
        /// </summary>
        public void ChangeMovementDirection()
        {
            // The direction is flipped first because MaximumEndAngle and the StartAngle clamp both
            // read it.
            this.IsWorkingFromLowerToBiggerAngle = !IsWorkingFromLowerToBiggerAngle;
            // The end jumps to the hardware end limit for the new direction.
            this.EndAngle = MaximumEndAngle;
            // Reassigning StartAngle to itself runs the setter again, so the start is clamped
            // against the new end. Example, Cubito_RollLeft from -90 to 90: after the flip
            // EndAngle is -90, and start -90 fails -90 - 20 >= -90, so it becomes -70.
            this.StartAngle = this.StartAngle;
            RaisePropertyChanged("StartAngle");
            this.RaisePropertyChanged("EndAngle");
            RaisePropertyChanged("EndAngleForSlider");
            // The effective range is then reset to the whole range; EndAngleForSlider equals
            // EndAngle while _ticksInterval is 1, so in the example the effective range becomes
            // -70 to -90.
            this.EffectiveStartAngle = this.StartAngle;
            this.EffectiveEndAngle = EndAngleForSlider;
            this.RaisePropertyChanged("EffectiveStartAngle");
            this.RaisePropertyChanged("EffectiveEndAngle");
            // The drawn angles depend on both start and end, so they are announced once more after
            // all assignments are done.
            this.RaisePropertyChanged("StartAngleView");
            this.RaisePropertyChanged("EndAngleView");
            this.RaisePropertyChanged("EffectiveStartAngleView");
            this.RaisePropertyChanged("EffectiveEndAngleView");
        }

        /// <summary>
        /// Assigns values of one parameter to current parameter.
        /// </summary>
        /// <param name="param">Parameter with values to assign.</param>
        public override void AssignParamValues(IParam param)
        {
            // A param that is not a ParamMachineRange makes paramToAssign null, and the next line
            // then throws NullReferenceException.
            ParamMachineRange paramToAssign = param as ParamMachineRange;

            // EndAngle is copied first so the final StartAngle assignment clamps against the new
            // end.
            EndAngle = paramToAssign.EndAngle;
            // The previous direction is kept so a direction change can be detected below.
            bool oldIsWorkingFromLowerToBiggerAngle = IsWorkingFromLowerToBiggerAngle;
            IsWorkingFromLowerToBiggerAngle = paramToAssign.IsWorkingFromLowerToBiggerAngle;
            MeasureInRuntime = paramToAssign.MeasureInRuntime;
            // With runtime measuring on, the local effective angles are kept unless the direction
            // changed or either of the two comparisons below holds; in those cases the source's
            // effective angles are taken.
            if (MeasureInRuntime)
            {
                MeasureInRuntimeOption = paramToAssign.MeasureInRuntimeOption;
                // True when the effective start lies before this instance's StartAngle in the
                // working direction; StartAngle has not been copied yet, so this compares with the
                // old start. Example, lower-to-bigger: effective start -40 with start -30 gives
                // true.
                bool effectiveStartAngleBiggerThanStartAngle = IsWorkingFromLowerToBiggerAngle ? EffectiveStartAngle < StartAngle : EffectiveStartAngle > StartAngle;
                bool effectiveEndAngleBiggerThanEndAngle;
                // Compares the effective end with the already copied EndAngle: lower-to-bigger is
                // true when the effective end is below EndAngle, e.g. 50 with EndAngle 60;
                // reversed is true when it is above.
                if (IsWorkingFromLowerToBiggerAngle)
                {
                    effectiveEndAngleBiggerThanEndAngle = EffectiveEndAngle < EndAngle;
                }
                else
                {
                    effectiveEndAngleBiggerThanEndAngle = EffectiveEndAngle > EndAngle;
                }

                if ((oldIsWorkingFromLowerToBiggerAngle != IsWorkingFromLowerToBiggerAngle)
                    || effectiveStartAngleBiggerThanStartAngle
                    || effectiveEndAngleBiggerThanEndAngle)
                {
                    EffectiveStartAngle = paramToAssign.EffectiveStartAngle;
                    EffectiveEndAngle = paramToAssign.EffectiveEndAngle;
                }
            }
            else
            {
                // Without runtime measuring the effective angles are copied from the source in
                // every case.
                EffectiveStartAngle = paramToAssign.EffectiveStartAngle;
                EffectiveEndAngle = paramToAssign.EffectiveEndAngle;
            }
            // StartAngle goes last so its setter clamps against the new end, and it may still move
            // the effective angles just assigned.
            StartAngle = paramToAssign.StartAngle;
        }

        /// <summary>
        /// Cloning this parameter.
        /// </summary>
        /// <returns>Cloned instace.</returns>
        public override IParam Clone()
        {
            // Initializer assignments run in the written order: Parent first so the hardware
            // limits apply, then direction and EndAngle before StartAngle so the clamp uses them,
            // and the effective angles last so they replace whatever the StartAngle setter
            // derived. The clone refers to the same Parent object.
            return new ParamMachineRange()
            {
                Parent = this.Parent,
                IsWorkingFromLowerToBiggerAngle = this.IsWorkingFromLowerToBiggerAngle,
                EndAngle = this.EndAngle,
                StartAngle = this.StartAngle,
                MeasureInRuntime = this.MeasureInRuntime,
                MeasureInRuntimeOption = this.MeasureInRuntimeOption,
                EffectiveStartAngle = this.EffectiveStartAngle,
                EffectiveEndAngle = this.EffectiveEndAngle
            };
        }

        /// <summary>
        /// Builds the preset ranges offered for the current hardware type, at most two per type.
        /// </summary>
        public override List<IParam> GetPresetOptions()
        {
            // Hardware types without a case return an empty list; Parent must be set because
            // HardwareType is read without a null check.
            List<IParam> presets = new List<IParam>();
            switch (Parent.HardwareType)
            {
                case Server.HardwareType.Cubito_FrontalPlaneLeft:
                case Server.HardwareType.Cubito_FrontalPlaneRight:
                    // Parent.Id 157 selects presets with MeasureInRuntime off and fixed effective
                    // angles, while other ids get presets with MeasureInRuntime on; every preset
                    // uses option s15.
                    if (Parent.Id == 157)
                    {
                        // Parent is assigned last in each initializer, so the StartAngle setter
                        // runs without a Parent and uses the default gap of 20; with these values
                        // no clamping occurs, e.g. 0 + 20 <= 60, and the effective angles are
                        // overwritten afterwards anyway.
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = true,
                            EndAngle = 60,
                            StartAngle = 0,
                            MeasureInRuntime = false,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 0,
                            EffectiveEndAngle = 60,
                            Parent = Parent,
                        });
                        // The second preset runs in the reversed direction, from 0 down to the
                        // reversed end limit of -30.
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = false,
                            EndAngle = -30,
                            StartAngle = 0,
                            MeasureInRuntime = false,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 0,
                            EffectiveEndAngle = -30,
                            Parent = Parent,
                        });
                    }
                    else
                    {
                        // Lower-to-bigger preset from -30 to 60 with runtime measuring; the stored
                        // effective angles equal the range.
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = true,
                            EndAngle = 60,
                            StartAngle = -30,
                            MeasureInRuntime = true,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = -30,
                            EffectiveEndAngle = 60,
                            Parent = Parent,
                        });
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = false,
                            EndAngle = -30,
                            StartAngle = 60,
                            MeasureInRuntime = true,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 60,
                            EffectiveEndAngle = -30,
                            Parent = Parent,
                        });
                    }
                    break;
                case Server.HardwareType.Cubito_RollLeft:
                case Server.HardwareType.Cubito_RollRight:
                    if (Parent.Id == 157)
                    {
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = true,
                            EndAngle = 90,
                            StartAngle = 0,
                            MeasureInRuntime = false,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 0,
                            EffectiveEndAngle = 90,
                            Parent = Parent
                        });
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = false,
                            EndAngle = -90,
                            StartAngle = 0,
                            MeasureInRuntime = false,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 0,
                            EffectiveEndAngle = -90,
                            Parent = Parent
                        });
                    }
                    else
                    {
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = true,
                            EndAngle = 90,
                            StartAngle = -90,
                            MeasureInRuntime = true,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = -90,
                            EffectiveEndAngle = 90,
                            Parent = Parent
                        });
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = false,
                            EndAngle = -90,
                            StartAngle = 90,
                            MeasureInRuntime = true,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 90,
                            EffectiveEndAngle = -90,
                            Parent = Parent
                        });
                    }
                    break;
                case Server.HardwareType.Cubito_SagittalPlaneLeft:
                case Server.HardwareType.Cubito_SagittalPlaneRight:
                    if (Parent.Id == 157)
                    {
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = true,
                            EndAngle = 70,
                            StartAngle = 0,
                            MeasureInRuntime = false,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 0,
                            EffectiveEndAngle = 70,
                            Parent = Parent
                        });
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = false,
                            EndAngle = -70,
                            StartAngle = 0,
                            MeasureInRuntime = false,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 0,
                            EffectiveEndAngle = -70,
                            Parent = Parent
                        });
                    }
                    else
                    {
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = true,
                            EndAngle = 70,
                            StartAngle = -70,
                            MeasureInRuntime = true,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = -70,
                            EffectiveEndAngle = 70,
                            Parent = Parent
                        });
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = false,
                            EndAngle = -70,
                            StartAngle = 70,
                            MeasureInRuntime = true,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 70,
                            EffectiveEndAngle = -70,
                            Parent = Parent
                        });
                    }
                    break;
                case Server.HardwareType.VectisAngle_Left:
                case Server.HardwareType.VectisAngle_Right:
                case Server.HardwareType.VectisV2Angle_Left:
                case Server.HardwareType.VectisV2Angle_Right:
                    if (Parent.Id == 157)
                    {
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = true,
                            EndAngle = 180,
                            StartAngle = 0,
                            MeasureInRuntime = false,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 0,
                            EffectiveEndAngle = 180,
                            Parent = Parent
                        });
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = false,
                            EndAngle = -30,
                            StartAngle = 0,
                            MeasureInRuntime = false,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 0,
                            EffectiveEndAngle = -30,
                            Parent = Parent
                        });
                    }
                    else
                    {
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = true,
                            EndAngle = 180,
                            StartAngle = -30,
                            MeasureInRuntime = true,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = -30,
                            EffectiveEndAngle = 180,
                            Parent = Parent
                        });
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = false,
                            EndAngle = -30,
                            StartAngle = 180,
                            MeasureInRuntime = true,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 180,
                            EffectiveEndAngle = -30,
                            Parent = Parent
                        });
                    }
                    break;
                case Server.HardwareType.VectisLegsAngle_Left:
                case Server.HardwareType.VectisLegsAngle_Right:
                    // For VectisLegsAngle the reversed preset starts at 60 and goes down to 0 in
                    // both branches.
                    if (Parent.Id == 157)
                    {
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = true,
                            EndAngle = 60,
                            StartAngle = 0,
                            MeasureInRuntime = false,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 0,
                            EffectiveEndAngle = 60,
                            Parent = Parent
                        });
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = false,
                            EndAngle = 0,
                            StartAngle = 60,
                            MeasureInRuntime = false,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 60,
                            EffectiveEndAngle = 0,
                            Parent = Parent
                        });
                    }
                    else
                    {
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = true,
                            EndAngle = 60,
                            StartAngle = 0,
                            MeasureInRuntime = true,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 0,
                            EffectiveEndAngle = 60,
                            Parent = Parent
                        });
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = false,
                            EndAngle = 0,
                            StartAngle = 60,
                            MeasureInRuntime = true,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 60,
                            EffectiveEndAngle = 0,
                            Parent = Parent
                        });
                    }
                    break;
                case Server.HardwareType.VectisMini_Left:
                case Server.HardwareType.VectisMini_Right:
                case Server.HardwareType.VectisMiniV2Angle_Left:
                case Server.HardwareType.VectisMiniV2Angle_Right:
                    if (Parent.Id == 157)
                    {
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = true,
                            EndAngle = 80,
                            StartAngle = 0,
                            MeasureInRuntime = false,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 0,
                            EffectiveEndAngle = 80,
                            Parent = Parent
                        });
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = false,
                            EndAngle = -80,
                            StartAngle = 0,
                            MeasureInRuntime = false,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 0,
                            EffectiveEndAngle = -80,
                            Parent = Parent
                        });
                    }
                    else
                    {
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = true,
                            EndAngle = 80,
                            StartAngle = -80,
                            MeasureInRuntime = true,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = -80,
                            EffectiveEndAngle = 80,
                            Parent = Parent
                        });
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = false,
                            EndAngle = -80,
                            StartAngle = 80,
                            MeasureInRuntime = true,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 80,
                            EffectiveEndAngle = -80,
                            Parent = Parent
                        });
                    }
                    break;
                case Server.HardwareType.JupiterAngle:
                    // For JupiterAngle the id 157 presets share a start of 60, going up to 90 or
                    // down to 0.
                    if (Parent.Id == 157)
                    {
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = true,
                            EndAngle = 90,
                            StartAngle = 60,
                            MeasureInRuntime = false,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 60,
                            EffectiveEndAngle = 90,
                            Parent = Parent
                        });
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = false,
                            EndAngle = 0,
                            StartAngle = 60,
                            MeasureInRuntime = false,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 60,
                            EffectiveEndAngle = 0,
                            Parent = Parent
                        });
                    }
                    else
                    {
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = true,
                            EndAngle = 90,
                            StartAngle = 0,
                            MeasureInRuntime = true,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 0,
                            EffectiveEndAngle = 90,
                            Parent = Parent
                        });
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = false,
                            EndAngle = 0,
                            StartAngle = 90,
                            MeasureInRuntime = true,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 90,
                            EffectiveEndAngle = 0,
                            Parent = Parent
                        });
                    }
                    break;
                case Server.HardwareType.VentriAngle:
                    // VentriAngle gets only one preset, lower-to-bigger from 90 to 180;
                    // IsDirectionChangeable also returns false for it.
                    if (Parent.Id == 157)
                    {
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = true,
                            EndAngle = 180,
                            StartAngle = 90,
                            MeasureInRuntime = false,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 90,
                            EffectiveEndAngle = 180,
                            Parent = Parent
                        });
                    }
                    else
                    {
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = true,
                            EndAngle = 180,
                            StartAngle = 90,
                            MeasureInRuntime = true,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 90,
                            EffectiveEndAngle = 180,
                            Parent = Parent
                        });
                    }
                    break;
                // All ManualexPro angle types share the same presets within -90 to 90.
                case Server.HardwareType.ManualexProAngle_FingerFlexionExtension:
                case Server.HardwareType.ManualexProAngle_FlexionExtension_Left:
                case Server.HardwareType.ManualexProAngle_FlexionExtension_Right:
                case Server.HardwareType.ManualexProAngle_PronationSupination_Left:
                case Server.HardwareType.ManualexProAngle_PronationSupination_Right:
                case Server.HardwareType.ManualexProAngle_RadialUlnarDeviation:
                    if (Parent.Id == 157)
                    {
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = true,
                            EndAngle = 90,
                            StartAngle = 0,
                            MeasureInRuntime = false,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 0,
                            EffectiveEndAngle = 90,
                            Parent = Parent
                        });
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = false,
                            EndAngle = -90,
                            StartAngle = 0,
                            MeasureInRuntime = false,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 0,
                            EffectiveEndAngle = -90,
                            Parent = Parent
                        });
                    }
                    else
                    {
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = true,
                            EndAngle = 90,
                            StartAngle = -90,
                            MeasureInRuntime = true,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = -90,
                            EffectiveEndAngle = 90,
                            Parent = Parent
                        });
                        presets.Add(new ParamMachineRange()
                        {
                            IsWorkingFromLowerToBiggerAngle = false,
                            EndAngle = -90,
                            StartAngle = 90,
                            MeasureInRuntime = true,
                            MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                            EffectiveStartAngle = 90,
                            EffectiveEndAngle = -90,
                            Parent = Parent
                        });
                    }
                    break;
            }

            return presets;
        }

        /// <summary>
        /// Loads the range from an XML element; the assignment order matters because the StartAngle
        /// setter clamps against whatever direction and EndAngle are set at that moment.
        /// </summary>
        public override void Initialize(System.Xml.Linq.XElement xElement)
        {
            // Convert.ToInt16 limits Start and End to the 16-bit range and throws for non-numeric
            // or out-of-range text.
            int startAngle = Convert.ToInt16(xElement.Element("Start").Value);
            int endAngle = Convert.ToInt16(xElement.Element("End").Value);

            // Direction comes from the parsed pair, with equal values counted as lower-to-bigger;
            // it is set first because MaximumEndAngle and the StartAngle clamp depend on it.
            IsWorkingFromLowerToBiggerAngle = endAngle >= startAngle;
            // The stored end is the hardware end limit, and the parsed End value only decides the
            // direction; Parent must already be assigned, or the limit is 0. Example:
            // Cubito_FrontalPlaneLeft with Start -30 and End 40 stores EndAngle 60.
            EndAngle = MaximumEndAngle;
            // The start is assigned after the end so it is clamped against it.
            StartAngle = startAngle;
            // Both Start and End must carry an m attribute; otherwise Attribute returns null and
            // reading Value throws.
            var effStartAtt = xElement.Element("Start").Attribute("m").Value;
            var effEndAtt = xElement.Element("End").Attribute("m").Value;
            // An empty m on either element means runtime measuring, which matches what Serialize
            // writes in that case.
            MeasureInRuntime = string.IsNullOrEmpty(effStartAtt) || string.IsNullOrEmpty(effEndAtt);
            // Under runtime measuring the effective range is the stored range; otherwise the m
            // values are parsed with Convert.ToInt32.
            EffectiveStartAngle = MeasureInRuntime ? StartAngle : Convert.ToInt32(effStartAtt);
            EffectiveEndAngle = MeasureInRuntime ? EndAngle : Convert.ToInt32(effEndAtt);
            // The option is extracted from the same element by the helper, after the angles have
            // been set.
            MeasureInRuntimeOption = MeasureInRuntimeHelpers.ExtractMeasureInRuntimeOption(xElement);
            // LogoPath depends only on Parent and is announced here so the icon refreshes once the
            // parameter is loaded.
            RaisePropertyChanged("LogoPath");
        }

        public override bool IsParamEqual(IParam param)
        {
            // As in AssignParamValues, a param of another type yields null and the first
            // comparison throws.
            ParamMachineRange pmr = param as ParamMachineRange;
            // Start, end, direction and the runtime flag must all match before the mode-specific
            // checks run.
            if (StartAngle == pmr.StartAngle && EndAngle == pmr.EndAngle && IsWorkingFromLowerToBiggerAngle == pmr.IsWorkingFromLowerToBiggerAngle
                && MeasureInRuntime == pmr.MeasureInRuntime)
            {
                // With runtime measuring only the option is compared, and the effective angles are
                // ignored.
                if (MeasureInRuntime)
                {
                    if (this.MeasureInRuntimeOption == pmr.MeasureInRuntimeOption)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // Without runtime measuring the effective angles decide, and the option is
                    // ignored.
                    if (this.EffectiveStartAngle == pmr.EffectiveStartAngle && this.EffectiveEndAngle == pmr.EffectiveEndAngle)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reported as shared; Serialize writes the same value into the IsShared attribute.
        /// </summary>
        public override bool IsShared { get { return true; } }
        
        /// <summary>
        /// Range-interface values: Start and End expose the effective angles as doubles.
        /// </summary>
        public double Start => this.EffectiveStartAngle;

        public double End => this.EffectiveEndAngle;

        /// <summary>
        /// MinimalValue is the stored StartAngle, while MaximalValue is the hardware end limit
        /// rather than EndAngle; the two match after Initialize or ChangeMovementDirection, which
        /// store that limit as EndAngle.
        /// </summary>
        public double MinimalValue => this.StartAngle;
        
        public double MaximalValue => this.MaximumEndAngle;

        public string Unit => "°";

        public override System.Xml.Linq.XElement Serialize()
        {
            // Writes the shape Initialize reads: Start and End elements holding StartAngle and
            // EndAngle, each with an m attribute carrying the effective angle or an empty m under
            // runtime measuring, e.g. <Start m="-10">-30</Start>, plus IsShared and time
            // attributes on the element named by SerializationParamName.
            return new System.Xml.Linq.XElement(SerializationParamName,
                new System.Xml.Linq.XAttribute("IsShared", true),
                new System.Xml.Linq.XAttribute("time", MeasureInRuntimeHelpers.GetMeasureInRuntimeString(this._measureInRuntimeOption)),
                new System.Xml.Linq.XElement("Start", new System.Xml.Linq.XAttribute("m", MeasureInRuntime ? string.Empty : this.EffectiveStartAngle.ToString()), StartAngle),
                new System.Xml.Linq.XElement("End", new System.Xml.Linq.XAttribute("m", MeasureInRuntime ? string.Empty : this.EffectiveEndAngle.ToString()), EndAngle));
        }

        protected static string RepresentParamForHashEvaluation(System.Xml.Linq.XElement xParameter)
        {
            // Formats one leaf as its name, "=", its text value, the letter m, the m attribute
            // value and a semicolon, e.g. "End=60m40;" or "End=60m;" when m is empty; an element
            // without m throws NullReferenceException.
            return xParameter.Name.LocalName + "=" + xParameter.Value + "m" + xParameter.Attribute("m").Value + ";";
        }
    }
}
