/*
 * Contract for a presenter that owns OxyPlot plot models for its parent analysis view. It resets
 * them, runs automatic analysis, and produces XML markers and a table of result strings.
 */
using Evvanor.VR.ViewModel.AppTherapist;
using OxyPlot;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.Helpers.AnalyzeHelpers
{
    public interface IAnalyzePresenter
    {
        public List<PlotModel> PlotModels { get; }
        public AnalyzeTestsViewModel Parent { get; }

        public XElement GenerateXMarkers();
        public ObservableCollection<ObservableCollection<string>> GenerateResults();
        public void ResetPlotModel();
        public void PerformAutoAnalyze();
    }
}
