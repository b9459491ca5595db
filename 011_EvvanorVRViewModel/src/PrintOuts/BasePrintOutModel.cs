/*
 * Abstract base for print-out view models, holding the header values (institution, owner, subject,
 * date, orientation) that subclasses set in their constructors and expose through read-only
 * virtual properties. A static factory chooses the concrete print-out type from the therapeutic
 * task id. drawPath turns two paired XML coordinate lists into an OxyPlot line chart with axes
 * centred on zero, for subclasses to reuse.
 */
using Evvanor.Common.Infrastructure;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Models.ChartModels;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel
{
    public abstract class BasePrintOutModel : ObservableObject
    {
        #region Protected members

        protected string _institutionName;
        protected string _printOutOwner;
        protected string _printoutSubject;
        protected DateTime _printOutDate;
        protected bool isPortraitOrientation;
        protected UnitSystems unitSystem;

        #endregion


        #region Constructors and builders

        /// <summary>
        /// Returns a list because the multitest branch can add several print-outs through AddRange,
        /// while every other branch adds exactly one. Only the two workout branches receive the
        /// charts. Any id not listed falls to the default workout results model, so a new
        /// task-specific print-out needs its own case here.
        /// </summary>
        public static List<BasePrintOutModel> CreateTherapeuticTaskResultsPrintOut(TherapeuticTaskResults therapeuticTaskResults,
            WebServicesClient.Server.Patient patient, Therapist therapist, ObservableCollection<SmallChartModel> charts)
        {
            List<BasePrintOutModel> printOuts = new List<BasePrintOutModel>();

            switch (therapeuticTaskResults.TherapeuticTask.Id)
            {
                case 119:
                    printOuts.Add(RombergTestPrintOutModel.CreateUsingAdapterToOldConstructor(therapeuticTaskResults, patient, therapist));
                    break;
                case 123:
                    printOuts.Add(UnterbergerTestPrintOutModel.CreateUsingAdapterToOldConstructor(therapeuticTaskResults, patient, therapist));
                    break;
                case 128:
                    printOuts.AddRange(MultitestPrintOutModel.CreateUsingAdapterToOldConstructor(therapeuticTaskResults, patient, therapist));
                    break;
                case 149:
                    printOuts.Add(StepTestPrintOutModel.CreateUsingAdapterToOldConstructor(therapeuticTaskResults, patient, therapist));
                    break;
                case 125:
                case 126:
                    printOuts.Add(WorkoutResultsWithPathPrintOutModel.CreateUsingAdapterToOldConstructor(therapeuticTaskResults, patient, therapist, charts));                    
                    break;
                default:
                    printOuts.Add(WorkoutResultsPrintOutModel.CreateUsingAdapterToOldConstructor(therapeuticTaskResults, patient, therapist, charts));
                    break;
            }

            return printOuts;
        }

        #endregion


        #region Properties

        /// <summary>
        /// Each property returns its protected field, so a field that a subclass constructor leaves
        /// unset reads as null, false or the default DateTime.
        /// </summary>
        public virtual string InstitutionName => _institutionName;
        public virtual string PrintOutOwner => _printOutOwner;
        public virtual string PrintOutSubject => _printoutSubject;
        public virtual DateTime PrintOutDate => _printOutDate;
        public virtual bool IsPortraitOrientation => isPortraitOrientation;
        public virtual bool IsDataExportable => false;

        #endregion


        #region Methods

        /// <summary>
        /// Empty hook: subclasses override it to add their own entries to the passed list, and the
        /// base adds nothing.
        /// </summary>
        protected virtual void fillStatistics(List<Statistic> statistics) { }
        public abstract IExcelSheet ExportData();

        /// <summary>
        /// Builds symmetric axes from -size to +size with a major step equal to the size, so
        /// gridlines fall at -size, 0 and +size. For example, an xSize of 20 gives an x axis from
        /// -20 to 20 labelled at -20, 0 and 20. Both axes use cm and have zoom disabled.
        /// </summary>
        protected virtual PlotModel drawPath(XElement xValues, XElement yValues, float xSize, float ySize)
        {
            PlotModel plot = new PlotModel();
            LineSeries pathSerie = new LineSeries();

            LinearAxis xAxis = new LinearAxis();
            LinearAxis yAxis = new LinearAxis();

            yAxis.Maximum = ySize;
            xAxis.Maximum = xSize;
            yAxis.Minimum = ySize * -1;
            xAxis.Minimum = xSize * -1;
            yAxis.MajorStep = ySize;
            xAxis.MajorStep = xSize;

            yAxis.StringFormat = "0.#";
            xAxis.StringFormat = "0.#";

            yAxis.Unit = xAxis.Unit = "cm";

            xAxis.Position = AxisPosition.Bottom;

            xAxis.MajorGridlineStyle = LineStyle.Solid;
            xAxis.MinorGridlineStyle = LineStyle.Dot;
            xAxis.IsZoomEnabled = false;

            yAxis.MajorGridlineStyle = LineStyle.Solid;
            yAxis.MinorGridlineStyle = LineStyle.Dot;
            yAxis.IsZoomEnabled = false;

            plot.Axes.Add(xAxis);
            plot.Axes.Add(yAxis);

            // Points are paired by position: the n-th i element of each list gives one point from
            // its v attribute. The value is parsed with the invariant culture, so a string such as
            // 1.5 reads the same under any locale.
            IList<XElement> xIValues = xValues.Elements("i").ToList();
            IList<XElement> yIValues = yValues.Elements("i").ToList();

            // If the counts differ, a fresh PlotModel is returned and the axes built above are
            // dropped, so the caller gets an empty chart.
            if (xIValues.Count != yIValues.Count) return new PlotModel();
            for (int i = 0; i < xIValues.Count; i++)
            {
                double x = Convert.ToDouble(xIValues[i].Attribute("v").Value, System.Globalization.CultureInfo.InvariantCulture);
                double y = Convert.ToDouble(yIValues[i].Attribute("v").Value, System.Globalization.CultureInfo.InvariantCulture);
                pathSerie.Points.Add(new DataPoint(x, y));
            }

            plot.Series.Add(pathSerie);
            return plot;
        }

        /// <summary>
        /// Gives both axes the same range and step.
        /// </summary>
        protected virtual PlotModel drawPath(XElement xValues, XElement yValues, float Size)
        {
            return drawPath(xValues, yValues, Size, Size);
        }

        #endregion       
    }
}
