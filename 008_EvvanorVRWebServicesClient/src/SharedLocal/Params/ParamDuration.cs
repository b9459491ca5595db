/*
 * Holds a duration in whole seconds, with a minutes view, a per-task minimum and a list of preset
 * values. It serializes as the bare number inside the parameter's element. Task id 155 lowers the
 * minimum to 10 seconds and adds a 10-second preset; other tasks get a 15-second minimum.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamDuration : BaseParam
    {
        #region IParam methods

        /// <summary>
        /// Expects a ParamDuration and compares only the seconds.
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            if ((param as ParamDuration).DurationInSeconds == this.DurationInSeconds)
            {
                return true;
            }
            return false;
        }

        public override void AssignParamValues(IParam param)
        {
            var p = param as ParamDuration;
            this.DurationInSeconds = p.DurationInSeconds;
        }

        /// <summary>
        /// The clone shares Parent, so the minimum and presets it derives come from the same task.
        /// </summary>
        public override IParam Clone()
        {
            var clone = new ParamDuration
            {
                Parent = this.Parent,
                DurationInSeconds = this.DurationInSeconds
            };
            return clone;
        }
        #endregion

        public override ParamTypes Type { get => ParamTypes.Duration; }
        public override ParamTileSize TileSize { get => ParamTileSize.Width2Height2; }

        public int MinDurationInSeconds
        {
            // A missing Parent counts as task 0 and so gets the 15-second minimum.
            get => (Parent?.Id ?? 0) == 155 ? 10 : 15;
        }

        private int _durationInSeconds;
        public int DurationInSeconds
        {
            get => _durationInSeconds;
            set
            {
                _durationInSeconds = value;
                RaisePropertyChanged(nameof(DurationInSeconds));
            }
        }

        public double DurationInMinutes
        {
            // The 60d divisor keeps the fraction: 90 seconds give 1.5, where integer division
            // would give 1.
            get => DurationInSeconds / 60d;
        }

        public override void Initialize(XElement xElement)
        {
            // The element text must be a plain integer; int.Parse throws on anything else,
            // decimals included.
            DurationInSeconds = int.Parse(xElement.Value);
        }

        public override XElement Serialize()
        {
            return new XElement(SerializationParamName, DurationInSeconds);
        }

        public override List<IParam> GetPresetOptions()
        {
            List<IParam> result = new List<IParam>();

            // Only task 155 gets the 10-second entry, listed first ahead of the fixed 30 to 300
            // second entries; a null Parent compares unequal and skips it.
            if (Parent?.Id == 155)
            {
                result.Add(new ParamDuration { DurationInSeconds = 10 });
            }

            result.Add(new ParamDuration { DurationInSeconds = 30 });
            result.Add(new ParamDuration { DurationInSeconds = 60 });
            result.Add(new ParamDuration { DurationInSeconds = 90 });
            result.Add(new ParamDuration { DurationInSeconds = 120 });
            result.Add(new ParamDuration { DurationInSeconds = 180 });
            result.Add(new ParamDuration { DurationInSeconds = 300 });

            return result;
        }
    }
}
