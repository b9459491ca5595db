/*
 * Models a range as minimum and maximum percentages of a sibling parameter's span, where the
 * sibling is the first parameter in Parent that implements IRangePercentageExable. Min and Max are
 * stored as set, and reads clamp them to slider bounds: either the sibling's MinimalValue and
 * MaximalValue expressed as percentages, or fixed bounds when the sibling measures at runtime or
 * is absent. The calculated values turn the percentages back into the sibling's units between
 * Start and End. Initialize and Serialize carry Min, Max and an optional name through XML.
 */
namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Evvanor.VR.WebServicesClient.Server;

    public class ParamRangePercentageEx : BaseParam
    {
        #region constructors

        #endregion

        #region properties

        /// <summary>
        /// Raw percentages as last set; they may lie outside the slider bounds, which the Min and
        /// Max getters apply on every read.
        /// </summary>
        private int _min;
        private int _max;
        /// <summary>
        /// Empty means the param reports the default name and serializes without a type attribute.
        /// </summary>
        private string _nameId = "";

        public override string NameId
        {
            get { return !String.IsNullOrEmpty(_nameId) ? _nameId : "rangeAdjustment"; }
        }

        public override string DescriptionId
        {
            get { return "rangeAdjustment"; }
        }

        public override string Id => Type + NameId;

        #endregion

        #region methods
        public override bool IsParamEqual(IParam param)
        {
            var converted = param as ParamRangePercentageEx;
            if (converted == null)
                return false;

            // Compares clamped Min and Max and the resolved name, so an unnamed param equals one
            // explicitly named with the default.
            return converted.Min == Min && converted.Max == Max && converted.NameId==NameId;
        }

        public override void AssignParamValues(IParam param)
        {
            var p = param as ParamRangePercentageEx;
            // Clamps the source values against this instance's own slider bounds, which depend on
            // this Parent rather than on the source's Parent.
            Min = p.Min < MinimumForSlider ? MinimumForSlider : p.Min;
            Max = p.Max > MaximumForSlider ? MaximumForSlider : p.Max;
            _nameId = param.NameId;
        }

        public override IParam Clone()
        {
            // The clone stores the resolved NameId, so cloning an unnamed param yields one that
            // serializes the default name as its type attribute.
            return new ParamRangePercentageEx
                   {
                       Parent = Parent,
                       Min = Min,
                       Max = Max,
                       _nameId = NameId
                   };
        }

        public override ParamTypes Type
        {
            get { return ParamTypes.RangePercentageEx; }
        }

        public override ParamTileSize TileSize
        {
            get { return ParamTileSize.Width2Height2; }
        }

        /// <summary>
        /// Reads the raw fields, so it reports whether the getters are currently clamping either
        /// end.
        /// </summary>
        public bool IsMinMaxClamped => _min < MinimumForSlider || _max > MaximumForSlider;

        public int Min
        {
            // Reads never go below MinimumForSlider even when the stored value does; the setter
            // keeps the raw value.
            get { return Math.Max(_min, MinimumForSlider); }
            set
            {
                _min = value;
                RaisePropertyChanged("Min");
            }
        }

        public int Max
        {
            get { return Math.Min(_max, MaximumForSlider); }
            set
            {
                _max = value;
                RaisePropertyChanged("Max");
            }
        }

        public int MinimumForSlider
        {
            get
            {
                // Without a sibling the bounds are the plain 0 to 100 range; runtime measurement
                // widens them to -50 to 150.
                if (ParentParam == null)
                    return 0;

                if (ParentParam.MeasureInRuntime)
                {
                    return -50;
                }

                // Otherwise the bound is where MinimalValue sits within Start to End, as a
                // percentage truncated by the int cast; MaximumForSlider does the same with
                // MaximalValue.
                return (int)((ParentParam.MinimalValue - ParentParam.Start) / (ParentParam.End - ParentParam.Start) * 100);
            }
        }

        public int MaximumForSlider
        {
            get
            {
                if (ParentParam == null)
                    return 100;

                if (ParentParam.MeasureInRuntime)
                {
                    return 150;
                }

                return (int)((ParentParam.MaximalValue - ParentParam.Start) / (ParentParam.End - ParentParam.Start) * 100);
            }
        }

        public double CalculatedMinValue
        {
            get
            {
                double result;
                if (ParentParam == null)
                {
                    result = 0;
                }
                else
                {
                    // Maps the percentage back to units: with Start 10, End 60 and Min 20, this
                    // gives 50 / 100.0 * 20 + 10 = 20.
                    result = (ParentParam.End - ParentParam.Start) / 100.0 * Min + ParentParam.Start;
                    if (!ParentParam.MeasureInRuntime)
                    {
                        // For an ascending limit, a result below MinimalValue resets Min to the
                        // slider bound and recomputes; for a descending limit, a result above it
                        // does the same. This read therefore writes Min and raises its change
                        // notification. Equal limits skip the check.
                        if (ParentParam.MinimalValue < ParentParam.MaximalValue)
                        {
                            if (result < ParentParam.MinimalValue)
                            {
                                Min = MinimumForSlider;
                                result = (ParentParam.End - ParentParam.Start)/100.0*Min + ParentParam.Start;
                            }
                        }
                        else if (ParentParam.MinimalValue > ParentParam.MaximalValue)
                        {
                            if (result > ParentParam.MinimalValue)
                            {
                                Min = MinimumForSlider;
                                result = (ParentParam.End - ParentParam.Start)/100.0*Min + ParentParam.Start;
                            }
                        }
                    }
                }
                // Results under 1 in magnitude keep one decimal, so 0.46 becomes 0.5; larger
                // results round to whole numbers, with halves going to the even neighbour.
                return (Math.Abs(result) < 1.0) ? Math.Round(result, 1): Math.Round(result);
            }
        }

        public double CalculatedMaxValue
        {
            get
            {
                double result;
                if (ParentParam == null)
                {
                    result = 0;
                }
                else
                {
                    // Mirrors CalculatedMinValue for Max, checking against MaximalValue in the
                    // opposite directions.
                    result = (ParentParam.End - ParentParam.Start)/100.0*Max + ParentParam.Start;
                    if (!ParentParam.MeasureInRuntime)
                    {
                        if (ParentParam.MinimalValue < ParentParam.MaximalValue)
                        {
                            if (result > ParentParam.MaximalValue)
                            {
                                Max = MaximumForSlider;
                                result = (ParentParam.End - ParentParam.Start)/100.0*Max + ParentParam.Start;
                            }
                        }
                        else if (ParentParam.MinimalValue > ParentParam.MaximalValue)
                        {
                            if (result < ParentParam.MaximalValue)
                            {
                                Max = MaximumForSlider;
                                result = (ParentParam.End - ParentParam.Start)/100.0*Max + ParentParam.Start;
                            }
                        }
                    }
                }
                return (Math.Abs(result) < 1.0) ? Math.Round(result, 1) : Math.Round(result);
            }
        }

        public string CalculatedValueUnit => ParentParam?.Unit ?? string.Empty;

        public bool ParentMeasureInRuntime => ParentParam?.MeasureInRuntime ?? false;

        public IRangePercentageExable ParentParam
        {
            get
            {
                // Evaluated on every access; it is null when Parent, its parameter list or a
                // matching parameter is missing.
                return (Parent?.Parameters?.FirstOrDefault(p => p is IRangePercentageExable)) as IRangePercentageExable;
            }
        }
        #endregion

        public override void Initialize(XElement xElement)
        {
            // Both Min and Max elements must be present and hold integer text; the values pass
            // through the setters unclamped.
            var min = Convert.ToInt32(xElement.Element("Min").Value);
            var max = Convert.ToInt32(xElement.Element("Max").Value);
            Min = min;
            Max = max;
            var type = xElement.Attribute("type");
            if(type != null)
                _nameId = (string) type;
        }

        public override XElement Serialize()
        {
            // XElement ignores a null content argument, so the type attribute appears only for an
            // explicit name; Min and Max are written clamped.
            return new XElement(SerializationParamName,
                                String.IsNullOrEmpty(_nameId)?null:new XAttribute("type", _nameId),
                                new XElement("Min", Min),
                                new XElement("Max", Max));
        }

        public override List<IParam> GetPresetOptions()
        {
            var all = new List<ParamRangePercentageEx>
                      {
                          new ParamRangePercentageEx {Min = 0, Max = 100, Parent = Parent},
                          new ParamRangePercentageEx {Min = 25, Max = 75, Parent = Parent},
                          new ParamRangePercentageEx {Min = -5, Max = 105, Parent = Parent}
                      };
            foreach (var param in all)
            {
                param._nameId = _nameId;
            }
            // Keeps presets whose raw values fit the bounds: with no sibling the bounds are 0 and
            // 100, so -5 to 105 is dropped and two presets remain; with runtime measurement all
            // three pass.
            return all.Where(preset => !preset.IsMinMaxClamped).Cast<IParam>().ToList();
        }
    }
}
