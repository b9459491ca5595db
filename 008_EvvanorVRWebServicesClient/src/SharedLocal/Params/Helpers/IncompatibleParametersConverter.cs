/*
 * Migrates parameters stored in an older form into their current types. It works either on loaded
 * model objects or on raw workout-template XML. Each entry in the converters list pairs a test
 * (ShouldBeConverted) with a rewrite (Convert). The public Convert overloads walk every parameter
 * and, wherever a converter matches, put the rewritten parameter in place of the old one. The
 * flags the rewrites return are ORed into the result, and the one registered converter reports
 * false in both overloads, so as listed every overload returns false.
 */
using Evvanor.VR.WebServicesClient.Server;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers
{
    public static class IncompatibleParametersConverter
    {
        #region IIncompatibleParametersConverter interface and implementations
        /// <summary>
        /// Both forms must agree: Convert has to accept whatever ShouldBeConverted accepted,
        /// returning the replacement and whether the model counts as changed.
        /// </summary>
        internal interface IIncompatibleParamConverter
        {
            bool ShouldBeConverted(IParam param);
            bool ShouldBeConverted(XElement xParam);
            (IParam Param, bool ModelIsDirty) Convert(IParam param);
            (XElement xParam, bool ModelIsDirty) Convert(XElement xParam);

        }

        /// <summary>
        /// Turns a Percent parameter named playerSpeed into an automatic-mode ParamSpeed that
        /// carries over the percent value together with its task's id.
        /// </summary>
        public class ParamPercentToParamSpeedConverter : IIncompatibleParamConverter
        {
            /// <summary>
            /// The new ParamSpeed keeps the old Parent, whose Id goes into SpeedValueLimitedByTask
            /// along with the percent value.
            /// </summary>
            public (IParam Param, bool ModelIsDirty) Convert(IParam param)
            {
                if (!(param is ParamPercent paramPercent))
                {
                    throw new System.ArgumentException("Invalid parameter");
                }

                var convertedParam = new ParamSpeed
                {
                    Parent = paramPercent.Parent,
                    SpeedAutomaticValue = new SpeedValueLimitedByTask(paramPercent.Parent.Id, paramPercent.Value),
                    Subtype = SpeedControlSubtypes.automatic
                };

                return (convertedParam, false);
            }

            /// <summary>
            /// The task id is read from the TherapeuticTaskId attribute two levels up (parameters,
            /// then therapeuticTask), so the element must still sit in that tree. Its text must
            /// parse as an int.
            /// </summary>
            public (XElement xParam, bool ModelIsDirty) Convert(XElement xParam)
            {
                if (xParam.Name.LocalName != "Percent")
                {
                    throw new System.ArgumentException("Invalid parameter");
                }

                var convertedParam = new ParamSpeed
                {
                    SpeedAutomaticValue = new SpeedValueLimitedByTask((int)xParam.Parent.Parent.Attribute("TherapeuticTaskId"), int.Parse(xParam.Value)),
                    Subtype = SpeedControlSubtypes.automatic
                };

                return (convertedParam.Serialize(), false);
            }

            public bool ShouldBeConverted(IParam param)
            {
                if (!(param is ParamPercent paramPercent))
                    return false;

                return paramPercent.NameId == "playerSpeed";
            }

            public bool ShouldBeConverted(XElement xParam)
            {
                return xParam.Name.LocalName == "Percent"
                    && xParam.Attribute("type").Value == "playerSpeed";
            }
        }
        #endregion

        /// <summary>
        /// Converters are tried on each parameter in list order, and a new converter takes effect
        /// only once an instance is added here.
        /// </summary>
        private static System.Collections.Generic.List<IIncompatibleParamConverter> converters =
            new System.Collections.Generic.List<IIncompatibleParamConverter>() {
                    new ParamPercentToParamSpeedConverter(),
                };

        /// <summary>
        /// Flattens segments into tasks and tasks into parameters; a null template returns false
        /// without doing any work.
        /// </summary>
        public static bool Convert(WorkoutTemplate workoutTemplate)
        {
            if (workoutTemplate is null)
            {
                return false;
            }

            bool modelIsDirty = false;
            foreach (var param in workoutTemplate.Segments
                .SelectMany(s => s.Tasks)
                .SelectMany(s => s.Parameters))
            {
                modelIsDirty |= Convert(param);
            }

            return modelIsDirty;
        }

        public static bool Convert(TherapeuticTask therapeuticTask)
        {
            if (therapeuticTask is null)
            {
                return false;
            }

            bool modelIsDirty = false;
            foreach (var param in therapeuticTask.Parameters)
            {
                modelIsDirty |= Convert(param);
            }

            return modelIsDirty;
        }

        /// <summary>
        /// Walks the workoutSegment, therapeuticTask and parameters children under the given root
        /// and replaces matching elements inside that tree, so the caller's XML is modified in
        /// place.
        /// </summary>
        public static bool Convert(XElement xWorkoutTemplate)
        {
            bool modelIsDirty = false;
            foreach (var xParam in xWorkoutTemplate.Elements("workoutSegment")
                .SelectMany(ws => ws.Elements("therapeuticTask")
                .SelectMany(tt => tt.Element("parameters").Elements())))
            {
                foreach (var converter in converters)
                {
                    if (converter.ShouldBeConverted(xParam))
                    {
                        var (convertedXParam, modelIsDirty2) = converter.Convert(xParam);
                        xParam.ReplaceWith(convertedXParam);
                        modelIsDirty |= modelIsDirty2;
                    }
                }
            }

            return modelIsDirty;
        }

        /// <summary>
        /// Replacement goes through the owning task's ReplaceParameter, so param.Parent must be set
        /// on any parameter that a converter matches.
        /// </summary>
        private static bool Convert(IParam param)
        {
            bool modelIsDirty = false;
            foreach (var converter in converters)
            {
                if (converter.ShouldBeConverted(param))
                {
                    var (convertedParam, modelIsDirty2) = converter.Convert(param);
                    param.Parent.ReplaceParameter(param, convertedParam);
                    modelIsDirty |= modelIsDirty2;
                }
            }

            return modelIsDirty;
        }
    }
}
