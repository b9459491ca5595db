/*
 * Describes one selectable report time range and computes its dates. For the presets One, Three
 * and Six, the dates are recomputed from DateTime.Now on every read: one, three or six months
 * back, up to now. For Custom and any unlisted value, the stored fields are returned. The text
 * properties derive a month count, a unit word and a date caption from the same range value.
 * CreateAllPossibleTimeRanges builds one instance per enum value for the selector dialogs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvanor.Common.Utility;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ReportPatientTimeRange : GalaSoft.MvvmLight.ObservableObject
    {
        public TrendTimeRanges TrendTimeRange { get; set; }

        public ReportPatientTimeRange() { }
        
        public static ReportPatientTimeRange Fake()
        {
            var timeRange = new ReportPatientTimeRange();
            timeRange.TrendTimeRange = TrendTimeRanges.One;

            return timeRange;
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        private DateTime _dateFrom;

        /// <summary>
        /// Example: with TrendTimeRange Three, a read returns that moment minus three months. The
        /// setter still stores the value and notifies, but the stored value is returned only for
        /// Custom or an unlisted range.
        /// </summary>
        public DateTime DateFrom
        {
            get
            {
                switch (TrendTimeRange)
                {
                    case TrendTimeRanges.Custom:
                        return _dateFrom;
                    case TrendTimeRanges.One:
                        return DateTime.Now.AddMonths(-1);
                    case TrendTimeRanges.Three:
                        return DateTime.Now.AddMonths(-3);
                    case TrendTimeRanges.Six:
                        return DateTime.Now.AddMonths(-6);
                    default:
                        return _dateFrom;
                }
            }
            set
            {
                _dateFrom = value;
                RaisePropertyChanged("DateFrom");
            }
        }

        private DateTime _dateTo;

        public DateTime DateTo
        {
            get
            {
                switch (TrendTimeRange)
                {
                    case TrendTimeRanges.Custom:
                        return _dateTo;
                    case TrendTimeRanges.One:
                    case TrendTimeRanges.Three:
                    case TrendTimeRanges.Six:
                        return DateTime.Now;
                    default:
                        return _dateTo;
                }
            }
            set
            {
                _dateTo = value;
                RaisePropertyChanged("DateTo");
            }
        }

        public string StringNumberOfMonths
        {
            get
            {
                if (TrendTimeRange == TrendTimeRanges.Custom)
                {
                    return "";
                }

                // Returns the enum's underlying integer as text, so the result depends on the
                // numeric values given to the preset members.
                return ((int)TrendTimeRange).ToString();
            }
        }

        public string Unit
        {
            get
            {
                // Three, Six and any unlisted value share the plural unit.
                switch (TrendTimeRange)
                {
                    case TrendTimeRanges.Custom:
                        return "custom";
                    case TrendTimeRanges.One:
                        return "month";
                    case TrendTimeRanges.Three:
                    case TrendTimeRanges.Six:
                    default:
                        return "months";
                }
            }
        }

        public string SelectedRangeDescription 
        {
            get 
            {
                return TrendTimeRange.ToString();
            }
        }

        public string DateDescription 
        {
            get 
            {
                // Passes both dates through StaticHelpers.DateToShortFormat and wraps them as
                // "(from - to)"; for presets, each read reflects the current time.
                return $"({StaticHelpers.DateToShortFormat(DateFrom)} - {StaticHelpers.DateToShortFormat(DateTo)})";
            }
        }

        /// <summary>
        /// The copy reads its dates through the getters, so a Custom range keeps its stored dates
        /// while presets stay computed from now. Because it is a new object, a dialog can change
        /// its selection and custom dates without touching the source item.
        /// </summary>
        public ReportPatientTimeRange Copy()
        {
            return new ReportPatientTimeRange()
            {
                TrendTimeRange = TrendTimeRange,
                DateFrom = DateFrom, 
                DateTo = DateTo, 
                IsSelected = IsSelected
            };
        }

        /// <summary>
        /// Generates list of time ranges that will be available in dialog
        /// </summary>
        public static List<ReportPatientTimeRange> CreateAllPossibleTimeRanges()
        {
            var allTimeRanges = new List<ReportPatientTimeRange>();

            // Enum.GetValues yields the members in ascending order of their underlying values,
            // which fixes the order of the returned list.
            foreach (TrendTimeRanges ranges in Enum.GetValues(typeof(TrendTimeRanges)).Cast<TrendTimeRanges>().ToList())
            {
                var newModel = new ReportPatientTimeRange() 
                {
                    TrendTimeRange = ranges
                };

                // Only Custom needs stored dates, and it starts as the year ending now; presets
                // compute their own.
                if (ranges == TrendTimeRanges.Custom)
                {
                    newModel.DateFrom = DateTime.Now.AddYears(-1);
                    newModel.DateTo = DateTime.Now;
                }

                allTimeRanges.Add(newModel);
            }
           
            return allTimeRanges;
        }
    }
}
