/*
 * Builds the live training-room chart for one panel instance on top of MainChartModel's plot model
 * and time axis. If the panel is offline, the constructor swaps in an empty PlotModel and stops.
 * Otherwise it runs a fixed sequence: title from the machine name, a thirty-minute time window,
 * one series per therapeutic task, then annotations. Current-time markers are added for every
 * workout report of every patient. Pause markers are added for the first patient only.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public class MainChartForTrainingRoomModel : MainChartModel
    {
        public MainChartForTrainingRoomModel(PatientPanelInstanceLive ppil)
        {
            if(!ppil.IsOnline)
            {
                // An offline panel gets a bare PlotModel with no title, axes, series or
                // annotations, replacing whatever _plotModel held before.
                _plotModel = new PlotModel();
                return;
            }

            setTitle(ppil);
            setPlotTimeSpan(ppil);   
            populatePlotModelWithData(ppil);
            addAnnotations(ppil);
        }

        private void setTitle(PatientPanelInstanceLive ppil) => _plotModel.Title = ppil.PatientPanelInstance.MachineName;

        private void setPlotTimeSpan(PatientPanelInstanceLive ppil)
        {
            // DateTime.Now is read at construction, so the window is fixed to the thirty minutes
            // before the chart was built and does not advance afterwards.
            DateTimeAxis.Minimum = OxyPlot.Axes.DateTimeAxis.ToDouble(DateTime.Now.AddMinutes(-30));
            DateTimeAxis.Maximum = OxyPlot.Axes.DateTimeAxis.ToDouble(DateTime.Now);

        }

        private void populatePlotModelWithData(PatientPanelInstanceLive ppil)
        {
            foreach (var pl in ppil.Patients)
            {
                foreach (var wr in pl.WorkoutReports)
                {
                    // Task counter used to alternate shades; it restarts at zero for each workout
                    // report.
                    int i = 0;
                    foreach (var therapeuticTasksResult in wr.TherapeuticTasks)
                    {
                        // The patient's index picks the base colour and i++ % 2 alternates the
                        // shade, so tasks 0, 1 and 2 of a report get shades 0, 1 and 0.
                        var oxyColor = OxyColor.Parse(ColorProvider.GetColorString(pl.IndexInParentingCollection, i++ % 2, 255));
                        // Alpha 200 replaces the 255 used when parsing, so task series are
                        // slightly translucent.
                        var serie = new TherapeuticTaskResultsOnMainChart(therapeuticTasksResult, OxyColor.FromArgb(200, oxyColor.R, oxyColor.G, oxyColor.B), false);
                        serie.DrawOnPlotModel(_plotModel);
                    }

                }
            }

        }

        private void addAnnotations(PatientPanelInstanceLive ppil)
        {
            addCurrentPointInTimeAnnotations(ppil);
            addPauseAnnotations(ppil);
        }

        private void addPauseAnnotations(PatientPanelInstanceLive ppil)
        {
            // Only the first patient's workout reports supply pause annotations; with no patients,
            // pl is null and an empty list is used instead.
            var pl = ppil.Patients.FirstOrDefault();
            var annotations = pl?.WorkoutReports
                .SelectMany(wr => PauseAnnotation.GetPauseAnnotations(wr))
                ?? new List<PauseAnnotation>();

            foreach (var annotation in annotations)
            {
                annotation.SetYAxisRange(0, 100);//Jsut for compatibility, proper YAxis is "Time" which I see as false
                _plotModel.Annotations.Add(annotation);
            }
        }

        private void addCurrentPointInTimeAnnotations(PatientPanelInstanceLive ppil)
        {
            foreach (var pl in ppil.Patients)
            {
                foreach (var wr in pl.WorkoutReports)
                {
                    // Adds one current-time annotation per workout report, so a patient with three
                    // reports adds three markers.
                    _plotModel.Annotations.Add(getCurrentPointInTimeAnnotation(wr));
                }
            }
        }
    }
}
