/*
 * Defines the common base for task parameters. Each concrete parameter supplies its type, tile
 * size, XML serialization, parsing, equality, cloning and presets. The base derives identifiers
 * from the type and works out sharing and editability from the owning task and the device's config
 * task. Static helpers turn XML back into parameters: CreateParamInstance picks a concrete class
 * from the element name, sets its Parent and then calls Initialize. A second group builds a string
 * from a parameter tree for hashing, recursing through GetStringForHashEvaluationForSingleParam
 * and StandardGetStringForHashEvaluation with children sorted first, so sibling order in the XML
 * does not change the result except among siblings with equal sort keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    /// <summary>
    /// Derives from MvvmLight's ObservableObject, so setters that call RaisePropertyChanged notify
    /// bound views.
    /// </summary>
    public abstract class BaseParam : ObservableObject, IParam
    {
        /// <summary>
        /// Backing field for IsSelected; only its setter writes it, and it raises a change
        /// notification on every assignment, even when the value is unchanged.
        /// </summary>
        private bool _isSelected;

        #region Abstract properties

        /// <summary>
        /// Type drives the default Id, NameId and the XML element name used by Serialize, so it
        /// must be the ParamTypes value that CreateParamInstance maps back to the same class.
        /// </summary>
        public abstract ParamTypes Type { get; }
        public abstract ParamTileSize TileSize { get; }

        public abstract void AssignParamValues(IParam param);
        public abstract IParam Clone();
        public abstract List<IParam> GetPresetOptions();
        public abstract void Initialize(XElement xElement);
        public abstract bool IsParamEqual(IParam param);
        public abstract XElement Serialize();

        /// <summary>
        /// Without an override this get-only auto-property stays 0.
        /// </summary>
        public virtual uint TilePriority { get; }

        #endregion

        #region Propereties

        /// <summary>
        /// IsShared compares Ids against the config task's parameters, so two parameters of the
        /// same Type count as the same unless a subclass overrides Id.
        /// </summary>
        public virtual string Id => Type.ToString();
        /// <summary>
        /// Built from the type name through ToLowerFirstChar; DescriptionId appends "Desc" to
        /// whatever this returns.
        /// </summary>
        public virtual string NameId => Type.ToString().ToLowerFirstChar();
        public virtual string NameIdSuffix => string.Empty;

        /// <summary>
        /// True only when a subclass overrides NameIdSuffix with a non-empty string.
        /// </summary>
        public bool HasNameIdSuffix => !string.IsNullOrEmpty(NameIdSuffix);

        public virtual string DescriptionId => $"{NameId}Desc";

        public virtual bool IsReplacingSomeParameter => false;

        /// <summary>
        /// The owning task; null for a detached parameter, which makes IsShared false and
        /// IsEditable true.
        /// </summary>
        public TherapeuticTask Parent { get; set; }

        /// <summary>
        /// Shared means the device required by the task's container has a config task whose
        /// parameter list holds a parameter with this Id; each missing link along Parent and
        /// Parent.Parent yields false instead of throwing.
        /// </summary>
        public virtual bool IsShared
        {
            get
            {
                if (Parent == null)
                {
                    return false;
                }

                // if task is new (is not in database yet), IsShared = false
                if (Parent.Parent == null)
                {
                    return false;
                }

                // if device doesn't have config task, IsShared = false
                if (Parent.Parent.DeviceRequired.GetConfigTaskId() == 0)
                {
                    return false;
                }

                // Matches on Id only, so the config task parameter's value plays no part.
                return Parent.Parent.DeviceRequired.GetConfigTask()
                        .Parameters.Any(e => e.Id == Id);
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Element name used by subclasses' Serialize; because it equals Type.ToString(),
        /// CreateParamInstance parses the written name back to the same type.
        /// </summary>
        protected string SerializationParamName => Type.ToString();
        #endregion

        #region Methods

        /// <summary>
        /// The string form is the XML from Serialize, so ToString output changes whenever any
        /// serialized field does.
        /// </summary>
        public override string ToString()
        {
            return $"{Serialize()}";
        }

        /// <summary>
        /// Same text as ToString, exposed as a property so it can be bound or read without a method
        /// call.
        /// </summary>
        public string Serialized => ToString();

        // if task is in ConfigTask, it isInConfigTask
        public bool IsInConfigTask => Parent != null && Parent.TaskType == TherapeuticTaskTypes.Config;

        // if no parent -> editable
        // if parent is config and there is already another task with the same type than param -> editable
        // if param is not shared parameter -> editable
        public bool IsEditable
        {
            get
            {
                if (Parent == null)
                {
                    return true;
                }
                // This branch covers a task whose container has no parent of its own: the
                // parameter stays editable when no task in that container has the same TaskType,
                // or when it is not shared.
                if ((Parent.Parent != null) && (Parent.Parent.Parent == null))
                {
                    return !Parent.Parent.Tasks.Any(task => task.TaskType == Parent.TaskType) || !IsShared;
                }

                // In every other case a shared parameter is editable only from inside the config
                // task.
                return !IsShared || IsInConfigTask;
            }
        }

        /// <summary>
        /// Returns false for the four excluded names, and also when any device parameter element
        /// has the same local name and the same "type" attribute; everything else is meaningful.
        /// Example: &lt;Speed type="x"/&gt; is not meaningful if some device lists &lt;Speed
        /// type="x"/&gt;, but is meaningful if devices list only &lt;Speed type="y"/&gt;.
        /// </summary>
        public static bool IsParameterMeaningfulInLevelCalculation(XElement xParam)
        {
            string paramName = xParam.Name.LocalName;

            // are excluded
            if (new[] { "Duration", "Range", "AngularRange", "CarpiMiniRange" }.Contains(paramName))
            {
                return false;
            }

            // A missing attribute converts to null, and a device element that also lacks "type"
            // then matches it, since null equals null.
            string paramType = (string)xParam.Attribute("type");

            // finding {Param} to see if is in the list of parameters that are not meaningful in level calculation
            var paramNodes = DeviceDatabaseHelper.GetAllDeviceParameters();

            // Scans every element of every device parameter list on each call, stopping at the
            // first match.
            foreach (var deviceParams in paramNodes)
            {
                foreach (var el in deviceParams.Elements())
                {
                    string name = el.Name.LocalName;
                    string type = (string)el.Attribute("type");

                    if (name == paramName && type == paramType)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Works on a copy, so the caller's element keeps its name and children; the copy's root is
        /// renamed to "parameters" and then hashed like any other node.
        /// </summary>
        public static string GetStringForHashEvaluation(XElement xParameters)
        {
            var paramsNode = new XElement(xParameters);
            paramsNode.Name = "parameters";

            return GetStringForHashEvaluationForSingleParam(paramsNode);
        }
        /// <summary>
        /// Dispatches on the element name parsed as ParamTypes. Five types have their own rules.
        /// Every other name, including one parsed as Unknown, goes to the standard rule, which
        /// calls back here for each child.
        /// </summary>
        public static string GetStringForHashEvaluationForSingleParam(XElement paramNode)
        {
            var paramType = paramNode.Name.LocalName.ParseEnum(ParamTypes.Unknown);
            switch (paramType)
            {
                case ParamTypes.Accessory:
                    return ParamAccessory.GetStringForHashEvaluationForSingleParam(paramNode);
                case ParamTypes.MachineRange:
                    return ParamMachineRange.GetStringForHashEvaluationForSingleParam(paramNode);
                case ParamTypes.Speed:
                    return ParamSpeed.GetStringForHashEvaluationForSingleParam(paramNode);
                case ParamTypes.TreadmillElevation:
                    return ParamTreadmillElevation.GetStringForHashEvaluationForSingleParam(paramNode);
                case ParamTypes.TreadmillSpeed:
                    return ParamTreadmillSpeed.GetStringForHashEvaluationForSingleParam(paramNode);
                default:
                    break;
            }

            return StandardGetStringForHashEvaluation(paramNode);
        }

        /// <summary>
        /// Only Speed elements are rewritten; any other element comes back as the same instance.
        /// </summary>
        public static XElement RepresentParamAsItsPredecessorIfIsReplacingParameter(XElement paramNode)
        {
            var paramType = paramNode.Name.LocalName.ParseEnum(ParamTypes.Unknown);
            switch (paramType)
            {
                case ParamTypes.Speed:
                    return ParamSpeed.RepresentMeAsMyPredecessor(paramNode);
                default:
                    break;
            }

            return paramNode;
        }

        /// <summary>
        /// True only for ParamDuration; every other parameter, null included, gives false.
        /// </summary>
        public static bool IsParameterOkToUnifyInTTsInSegment(IParam param)
        {
            if (param is ParamDuration)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True for the twelve range classes listed; each type test also matches subclasses of
        /// those classes.
        /// </summary>
        public static bool IsParameterOkToUnifyInTTsInSegmentWhenTTsMatchCMs(IParam param)
        {
            if (param is ParamCarpiMiniRange ||
                param is ParamForceRange ||
                param is ParamMachineRange ||
                param is ParamPulmoRange ||
                param is ParamRange ||
                param is ParamRangePercentageEx ||
                param is ParamRangeRobot ||
                param is ParamScalingRange2D ||
                param is ParamScalingRange ||
                param is ParamTargetNumberRange ||
                param is ParamTelkoRange ||
                param is ParamAngularRange)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps the element's local name to a concrete parameter class; a ParamTypes value with no
        /// case here leaves the result null and throws below.
        /// </summary>
        public static IParam CreateParamInstance(XElement xParam, TherapeuticTask parent)
        {
            IParam resultingParam = null;
            var paramType = xParam.Name.LocalName.ParseEnum(ParamTypes.Unknown);

            switch (paramType)
            {
                case ParamTypes.ActivePositions:
                    resultingParam = new ParamActivePositions();
                    break;
                case ParamTypes.ActivePositionsExtended:
                    resultingParam = new ParamActivePositionsExtended();
                    break;
                case ParamTypes.ActivePositionsAngular:
                    resultingParam = new ParamActivePositionsAngular();
                    break;
                case ParamTypes.Angle:
                    resultingParam = new ParamAngle();
                    break;
                case ParamTypes.AlfaConfiguration:
                    resultingParam = new ParamAlfaConfiguration();
                    break;
                case ParamTypes.Area:
                    resultingParam = new ParamArea();
                    break;
                case ParamTypes.Boolean:
                    resultingParam = new ParamBoolean();
                    break;
                case ParamTypes.Duration:
                    resultingParam = new ParamDuration();
                    break;
                case ParamTypes.Direction:
                    resultingParam = new ParamDirection();
                    break;
                case ParamTypes.GraphConfiguration:
                    resultingParam = new ParamGraphConfiguration();
                    break;
                case ParamTypes.PathConfiguration:
                    resultingParam = new ParamPathConfiguration();
                    break;
                case ParamTypes.Interval:
                    resultingParam = new ParamInterval();
                    break;
                case ParamTypes.MinitaskDuration:
                    resultingParam = new ParamMinitaskDuration();
                    break;
                case ParamTypes.MovementMode:
                    resultingParam = new ParamMovementMode();
                    break;
                case ParamTypes.Number:
                    resultingParam = new ParamNumber();
                    break;
                case ParamTypes.Percent:
                    resultingParam = new ParamPercent();
                    break;
                case ParamTypes.Range:
                    resultingParam = new ParamRange();
                    break;
                case ParamTypes.RangePercentageEx:
                    resultingParam = new ParamRangePercentageEx();
                    break;
                case ParamTypes.ResistanceRubber:
                    resultingParam = new ParamResistanceRubber();
                    break;
                case ParamTypes.RouteShape:
                    resultingParam = new ParamRouteShape();
                    break;
                case ParamTypes.SigmaConfiguration:
                    resultingParam = new ParamSigmaConfiguration();
                    break;
                case ParamTypes.SubControlMode:
                    resultingParam = new ParamSubControlMode();
                    break;
                case ParamTypes.String:
                    resultingParam = new ParamString();
                    break;
                case ParamTypes.TargetNumberRange:
                    resultingParam = new ParamTargetNumberRange();
                    break;
                case ParamTypes.TelkoConfiguration:
                    resultingParam = new ParamTelkoConfiguration();
                    break;
                case ParamTypes.Unknown:
                    resultingParam = new ParamUnknown();
                    break;
                case ParamTypes.Protocol:
                    resultingParam = new ParamProtocol();
                    break;
                case ParamTypes.WeightDistribution:
                    resultingParam = new ParamWeightDistribution();
                    break;
                case ParamTypes.Instructions:
                    resultingParam = new ParamInstructions();
                    break;
                case ParamTypes.MachineRange:
                    resultingParam = new ParamMachineRange();
                    break;
                case ParamTypes.ForceRange:
                    resultingParam = new ParamForceRange();
                    break;
                case ParamTypes.TelkoRange:
                    resultingParam = new ParamTelkoRange();
                    break;
                case ParamTypes.BaseType:
                    resultingParam = new ParamBaseType();
                    break;
                case ParamTypes.ZoneHR:
                    resultingParam = new ParamZoneHR();
                    break;
                case ParamTypes.Difficulty:
                    resultingParam = new ParamDifficulty();
                    break;
                case ParamTypes.RangeRobot:
                    resultingParam = new ParamRangeRobot();
                    break;
                case ParamTypes.PulmoRange:
                    resultingParam = new ParamPulmoRange();
                    break;
                case ParamTypes.ScalingRange:
                    resultingParam = new ParamScalingRange();
                    break;
                case ParamTypes.ScalingRange2D:
                    resultingParam = new ParamScalingRange2D();
                    break;
                case ParamTypes.CarpiMiniRange:
                    resultingParam = new ParamCarpiMiniRange();
                    break;
                case ParamTypes.XCogniEdgeDistance:
                    resultingParam = new ParamXCogniEdgeDistance();
                    break;
                case ParamTypes.Accessory:
                    resultingParam = new ParamAccessory();
                    break;
                case ParamTypes.Speed:
                    resultingParam = new ParamSpeed();
                    break;
                case ParamTypes.AngularRange:
                    resultingParam = new ParamAngularRange();
                    break;
                case ParamTypes.TreadmillSpeed:
                    resultingParam = new ParamTreadmillSpeed();
                    break;
                case ParamTypes.TreadmillElevation:
                    resultingParam = new ParamTreadmillElevation();
                    break;
                case ParamTypes.LinearRange:
                    resultingParam = new ParamLinearRange();
                    break;
            }

            if (resultingParam == null)
            {
                throw new Exception($"No such parameter: ({paramType})");
            }

            // Parent is set before Initialize because Initialize may read it:
            // ParamLinearRange.Initialize takes MaxMachine from Parent.HardwareType when Min or
            // Max is empty.
            resultingParam.Parent = parent;
            resultingParam.Initialize(xParam);

            return resultingParam;
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// A node with children yields the concatenated strings of its sorted children, each passed
        /// back through the dispatcher; a leaf yields "Name=Value;". Example:
        /// &lt;parameters&gt;&lt;B&gt;2&lt;/B&gt;&lt;A&gt;1&lt;/A&gt;&lt;/parameters&gt;, with no
        /// "type" attributes and names that select no special rule, sorts A before B and gives
        /// "A=1;B=2;".
        /// </summary>
        protected static string StandardGetStringForHashEvaluation(XElement xElement)
        {
            string result = string.Empty;
            if (xElement.Elements().Any())
            {
                foreach (var xParameter in OrderParamsForHashEvaluation(xElement))
                {
                    result += GetStringForHashEvaluationForSingleParam(xParameter);
                }
            }
            else
            {
                return RepresentParamForHashEvaluation(xElement);
            }

            return result;
        }

        /// <summary>
        /// Sort keys come from each child's predecessor form, so a replacing parameter sorts where
        /// the one it replaces would, while the returned elements are the children themselves. An
        /// element lacking "type" has a null key, which sorts before any string.
        /// </summary>
        protected static IEnumerable<XElement> OrderParamsForHashEvaluation(XElement paramNode)
        {
            // Copying first keeps the caller's tree untouched.
            var clone = new XElement(paramNode);
            return clone.Elements().Select(param =>
            {
                // Each pair keeps the original child for the result and its predecessor form for
                // the sort keys.
                return (param, RepresentParamAsItsPredecessorIfIsReplacingParameter(param));
            }).ToList()
                .OrderBy((pair) => (string)pair.Item2.Attribute("type"))
                .ThenBy((pair) => pair.Item2.Name.LocalName)
                .Select(op => op.Item1);
        }

        /// <summary>
        /// Formats [xParameter] for hash evaluation.
        ///
        /// THIS FUNCTION IS USED FOR HASH EVALUATION.
        /// </summary>
        /// <param name="xParameter">xElement that has names and values of parameter.</param>
        /// <returns>Formated string in %parameter_name%=%parameter_value%</returns>
        protected static string RepresentParamForHashEvaluation(XElement xParameter)
        {
            string result = xParameter.Name.LocalName;

            // Example: <Duration>30</Duration> gives "Duration=30;", and an empty <A/> gives
            // "A=;".
            if (xParameter.Value != null)
            {
                result += "=" + xParameter.Value;
            }

            result += ";";

            return result;
        }

        /// <summary>A leg setting left unset is written as an empty element.</summary>
        protected static int? ParseNullableInt(string value)
        {
            // int.Parse throws FormatException for non-numeric text and OverflowException for
            // values outside the int range.
            return string.IsNullOrEmpty(value) ? (int?)null : int.Parse(value);
        }
        #endregion
    }
}
