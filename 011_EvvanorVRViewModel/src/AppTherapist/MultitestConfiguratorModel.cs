using System;
using System.Collections.Generic;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class MultitestConfiguratorModel
    {
        private List<ReportPart> _parts;       

        /// <summary>
        /// Builds one ReportPart per summary, in the same order, copying Type and ShowChart. An
        /// empty Summaries list gives an empty Parts list.
        /// </summary>
        public MultitestConfiguratorModel(MultitestPrintOutModel page)
        {
            _parts = new List<ReportPart>();            
            foreach (MultitestPhaseSummary summary in page.Summaries)
            {
                _parts.Add(new ReportPart(summary.Type, summary.ShowChart));
            }
        }

        public List<ReportPart> Parts
        {
            get
            {
                return _parts;
            }

            set
            {
                _parts = value;
            }
        }

        public bool CancelEdit { get; set; }
    }
}
