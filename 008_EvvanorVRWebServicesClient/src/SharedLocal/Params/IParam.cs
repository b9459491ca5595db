/*
 * Defines the parameter kinds and the contract each parameter follows: identity and display data,
 * a settable Parent task, conversion to and from XML through Initialize and Serialize, selection
 * state, and comparing, copying and cloning values. A parameter's ParamTypes value says which kind
 * it is.
 */
using System.Xml.Linq;
using System.Collections.Generic;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{

    /// <summary>
    /// Members count up from zero in declaration order, except where a value is pinned, so any
    /// stored numbers depend on that order.
    /// </summary>
    public enum ParamTypes
    {
        ActivePositions = 0,
        ActivePositionsExtended,
        ActivePositionsAngular,
        Angle,
        AlfaConfiguration,
        Area,
        Boolean,
        Duration,
        Direction,
        GraphConfiguration,
        PathConfiguration,
        Interval,
        MinitaskDuration,
        MovementMode,
        Number,
        Percent,
        Range,
        /// <summary>
        /// Pinning this member at 19 leaves 17 and 18 unused, so ResistanceRubber becomes 20 and
        /// each later member counts on from there.
        /// </summary>
        RangePercentageEx = 19,
        ResistanceRubber,
        RouteShape,
        SigmaConfiguration,
        SubControlMode,
        String,
        TargetNumberRange,
        TelkoConfiguration,
        Unknown,
        Protocol,
        WeightDistribution,
        Instructions,
        MachineRange,
        ForceRange,
        TelkoRange,
        ScalingRange,
        ScalingRange2D,
        BaseType,
        ZoneHR,
        Difficulty,
        RangeRobot,
        PulmoRange,
        CarpiMiniRange,
        XCogniEdgeDistance,
        Accessory,
        AngularRange,
        Speed,
        TreadmillSpeed,
        TreadmillElevation,
        LinearRange,
        Bool,
        DurationRule,
        Float,
        FloatSerie,
        GalileoTherapyPlanId,
        Int,
        IntEnum,
        IntEnumFromList,
        IntEnumSerie,
        IntRangeSerie,
        IntSerie,
        IntSplitted,
        Password,
        PositionRule,
        StringEnum,
        StringEnumSerie,
        StringSerie,
        Time,
        ValueRule,
    }

    public interface IParam
    {
        string Id { get; }
        string NameId { get; }
        string DescriptionId { get; }

        ParamTypes Type { get; }
        bool IsShared { get; }
        bool IsEditable { get; }
        ParamTileSize TileSize { get; }
        uint TilePriority { get; }

        TherapeuticTask Parent { get; set; }
        void Initialize(XElement xElement);
        XElement Serialize();
        string Serialized { get; }

        bool IsSelected { get; set; }

        /// <summary>
        /// IsParamEqual and AssignParamValues take another IParam to compare with or to copy values
        /// from.
        /// </summary>
        bool IsParamEqual(IParam param);
        void AssignParamValues(IParam param);
        IParam Clone();
        List<IParam> GetPresetOptions();
    }
}
