using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models.ChartModels;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// The print-out of a task's results with the path the patient went: its x values (statistic type 11) against
    /// its y values (type 12), as the stability tests record them.
    /// </summary>
    public class WorkoutResultsWithPathPrintOutModel : WorkoutResultsPrintOutModel
    {
        private PlotModel _path;

        public static new WorkoutResultsWithPathPrintOutModel CreateUsingAdapterToOldConstructor(TherapeuticTaskResults therapeuticTaskResults, Patient patient, Therapist therapist, ObservableCollection<SmallChartModel> charts)
        {
            return new WorkoutResultsWithPathPrintOutModel(therapist, patient, new TherapeuticTaskFactory(therapeuticTaskResults.TherapeuticTask), charts, new Device(therapeuticTaskResults.Device).Name, therapeuticTaskResults.TimeStarted, therapeuticTaskResults.Statistics);
        }

        public WorkoutResultsWithPathPrintOutModel(Therapist therapist, Patient patient, TherapeuticTaskFactory ttf, ObservableCollection<SmallChartModel> smallCharts, string device, DateTime timeStarted, IEnumerable<Statistic> statistics)
            : base(therapist, patient, ttf, smallCharts, device, timeStarted, statistics)
        {
            Statistic xStatistic = _statistics.FirstOrDefault(s => s.StatisticType == 11 && s.HasResources);
            Statistic yStatistic = _statistics.FirstOrDefault(s => s.StatisticType == 12 && s.HasResources);
            if (xStatistic == null || yStatistic == null)
            {
                _path = new PlotModel();
                return;
            }

            float size = (float)Math.Ceiling(xStatistic.DataPoints.Concat(yStatistic.DataPoints).Max(dp => Math.Abs(dp.Y)));
            _path = drawPath(XElement.Parse(xStatistic.Serialize()), XElement.Parse(yStatistic.Serialize()), size);
        }

        public PlotModel Path
        {
            get { return _path; }
        }
    }
}
