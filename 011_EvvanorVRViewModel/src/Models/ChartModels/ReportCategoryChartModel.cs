/*
 * Report chart model that adds nothing of its own; all of its plot setup comes from the
 * ReportMainChartModel base constructor.
 */
using GalaSoft.MvvmLight.Messaging;
using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient;
using OxyPlot;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    class ReportCategoryChartModel : ReportMainChartModel
    {
        public ReportCategoryChartModel()
        {
        
        }
       
    }
}
