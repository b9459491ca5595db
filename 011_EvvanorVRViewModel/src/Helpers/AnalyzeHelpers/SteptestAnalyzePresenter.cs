/*
 * Builds two time-series charts, one per leg, from the model's two raw sample lists, and lets the
 * user mark steps on them with vertical marker lines. Markers come from short left clicks, from
 * automatic detection of load rising from zero, or from saved XML metadata. Each marker can be
 * dragged, or removed together with its partner by a non-left click. Consecutive markers, once
 * sorted by time, are paired into shaded step rectangles. The markers are then written back to XML
 * and, with the raw data, turned into per-leg statistics. Zoom is mirrored between the two charts,
 * and both charts share one click timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.ViewModel.Helpers.Utility;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace Evvanor.VR.ViewModel.Helpers.AnalyzeHelpers
{
    /// <summary>
    /// Presenter for step-test analysis; all chart state is built in the constructor and is then
    /// changed only through mouse events and the IAnalyzePresenter calls.
    /// </summary>
    public class SteptestAnalyzePresenter : IAnalyzePresenter
    {
        #region Fields

        /// <summary>
        /// Chart for RawData[0]; the right-leg chart below uses RawData[1].
        /// </summary>
        private PlotModel _leftLegPlotModel;
        private PlotModel _rightLegPlotModel;
        
        /// <summary>
        /// Time axes (key "d") of the two charts, fetched in addEventHandlersToPlots; they drive
        /// zoom mirroring and the mapping from mouse pixel to time.
        /// </summary>
        private LinearAxis _leftLegAxis;
        private LinearAxis _rightLegAxis;
        
        /// <summary>
        /// Set while one axis is copying the other's range, so that the copied zoom does not start
        /// a mirror in the opposite direction.
        /// </summary>
        private bool isInternalAxisChange;

        private AnalyzeSteptestModel _model;
        private AnalyzeTestsViewModel _parent;

        /// <summary>
        /// Shared by both charts: mouse-down stores the tick count and button here, and mouse-up
        /// reads them to tell a short left click from a longer press, then clears the timer.
        /// </summary>
        private long _clickTimer;
        private OxyMouseButton _buttonClicked;

        #endregion

        #region Ctor

        /// <summary>
        /// Everything is built at once; any failure during loading is passed to ExceptionHandler
        /// inside loadData rather than thrown to the caller.
        /// </summary>
        public SteptestAnalyzePresenter(AnalyzeSteptestModel model, AnalyzeTestsViewModel parent)
        {
            _parent = parent;
            _model = model;

            loadData();
        }

        #endregion

        #region Props

        public AnalyzeSteptestModel Model => _model;

        public AnalyzeTestsViewModel Parent => _parent;

        // Returns the list of plot models to render
        public List<PlotModel> PlotModels
        {
            get
            {
                // Returns a new list on each call, left leg first, holding the same two chart
                // instances.
                return new List<PlotModel> { _leftLegPlotModel, _rightLegPlotModel };
            }
        }

        #endregion

        #region IAnalyzePresenter

        /// <summary>
        /// Serializes the current markers and hands them, with the raw data, to SteptestReportParts
        /// to split into steps. If either leg has no step, the method throws before any Max call,
        /// because Max throws on an empty sequence. Each of the ten rows holds the statistic type
        /// as an integer string, the value formatted to two decimals, and that leg's step count.
        /// </summary>
        public ObservableCollection<ObservableCollection<string>> GenerateResults()
        {
            SteptestReportParts parts = new SteptestReportParts(GenerateXMarkers(), _model.RawData);
            if (parts.LeftLegSteps.Count == 0 || parts.RightLegSteps.Count == 0)
            {
                throw new EvvanorException("improperlyMarkedSteps");
            }
            ObservableCollection<ObservableCollection<string>> steptestResultsObservableCollection = new ObservableCollection<ObservableCollection<string>>
            {
                new ObservableCollection<string> { ((int)SteptestStatisticTypes.maxImpactLeftLeg).ToString(), parts.LeftLegSteps.Max(x => x.MaxWeight).ToString("0.00"), parts.LeftLegSteps.Count.ToString() },
                new ObservableCollection<string> { ((int)SteptestStatisticTypes.maxImpactRightLeg).ToString(), parts.RightLegSteps.Max(x => x.MaxWeight).ToString("0.00"), parts.RightLegSteps.Count.ToString() },
                new ObservableCollection<string> { ((int)SteptestStatisticTypes.maxStanceTimeLeftLeg).ToString(), parts.LeftLegSteps.Max(x => x.StancePhaseTime).ToString("0.00"), parts.LeftLegSteps.Count.ToString() },
                new ObservableCollection<string> { ((int)SteptestStatisticTypes.maxStanceTimeRightLeg).ToString(), parts.RightLegSteps.Max(x => x.StancePhaseTime).ToString("0.00"), parts.RightLegSteps.Count.ToString() },
                new ObservableCollection<string> { ((int)SteptestStatisticTypes.maxDurationLeftLeg).ToString(), parts.LeftLegSteps.Max(x => x.Duration).ToString("0.00"), parts.LeftLegSteps.Count.ToString() },
                new ObservableCollection<string> { ((int)SteptestStatisticTypes.maxDurationRightLeg).ToString(), parts.RightLegSteps.Max(x => x.Duration).ToString("0.00"), parts.RightLegSteps.Count.ToString() },
                new ObservableCollection<string> { ((int)SteptestStatisticTypes.maxSwingTimeLeftLeg).ToString(), parts.LeftLegSteps.Max(x => x.SwingPhaseTime).ToString("0.00"), parts.LeftLegSteps.Count.ToString() },
                new ObservableCollection<string> { ((int)SteptestStatisticTypes.maxSwingTimeRightLeg).ToString(), parts.RightLegSteps.Max(x => x.SwingPhaseTime).ToString("0.00"), parts.RightLegSteps.Count.ToString() },
                new ObservableCollection<string> { ((int)SteptestStatisticTypes.cadenceLeftLeg).ToString(), parts.CadenceLeftLeg.ToString("0.00"), parts.LeftLegSteps.Count.ToString() },
                new ObservableCollection<string> { ((int)SteptestStatisticTypes.cadenceRightLeg).ToString(), parts.CadenceRightLeg.ToString("0.00"), parts.RightLegSteps.Count.ToString() }
            };
            return steptestResultsObservableCollection;
        }

        /// <summary>
        /// Produces markers &gt; leftLeg|rightLeg &gt; m elements with a tick value in "t", the
        /// same layout that loadData reads back.
        /// </summary>
        public XElement GenerateXMarkers()
        {
            XElement markersEl = new XElement("markers");
            markersEl.Add(this.generateMarkers("leftLeg", _leftLegPlotModel));
            markersEl.Add(this.generateMarkers("rightLeg", _rightLegPlotModel));

            return markersEl;
        }

        /// <summary>
        /// Each call clears the chart and places new markers synchronously, but it returns at its
        /// first await. The weak-step filtering and the rectangle redraw finish later.
        /// </summary>
        public void PerformAutoAnalyze()
        {
            performAutoAnalyze(_leftLegPlotModel);
            performAutoAnalyze(_rightLegPlotModel);
        }

        /// <summary>
        /// Resets both time axes, which undoes any zoom or pan the user has applied.
        /// </summary>
        public void ResetPlotModel()
        {
            _leftLegAxis.Reset();
            _rightLegAxis.Reset();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Detects contacts from the shape of the load curve. Example with Y = 0, 0.1, 3, 5, 0.2,
        /// 0, 4 at times t0 to t6: the first loop marks t2, the first point that follows a
        /// near-zero value. The second loop marks t5 and t6 when load that rounds to zero rises
        /// again. This gives markers [t2, t5, t6], so each pair spans one contact up to the last
        /// unloaded sample before the next contact.
        /// </summary>
        private async void performAutoAnalyze(PlotModel plotModel)
        {
            // Removes every annotation, including manual markers and step rectangles, before new
            // markers are placed.
            plotModel.Annotations.Clear();

            LineSeries s = plotModel.Series.FirstOrDefault() as LineSeries;
            if (s == null)
            {
                return;
            }

            // Starts at MaxValue so that the first point can never satisfy the near-zero test
            // against a missing predecessor.
            double former = double.MaxValue;
            double latter = double.MaxValue;
            double left = double.MaxValue;
            // Near-zero threshold in metric units; it is converted below when the axis shows an
            // imperial unit.
            double delta = 0.2;

            string serieYUnit = s.YAxis.Unit;
            if (StaticHelpers.IsUnitImperial(serieYUnit))
            {
                string complementaryUnit = StaticHelpers.GetComplementaryUnit(serieYUnit);
                delta = StaticHelpers.ConvertValue(delta, complementaryUnit, serieYUnit);        // converting delta in metric to appropriate imperial
            }

            foreach (DataPoint point in s.Points)
            {
                // If no rise is ever found, left stays MaxValue and the second loop sees no
                // points, so no further markers are added.
                if (Math.Abs(former) <= delta && Math.Round(point.Y) != 0)
                {
                    this.addMarkerAnnotation(plotModel, DateTimeAxis.ToDateTime(point.X));
                    left = latter = point.X;
                    break;
                }
                former = point.Y;
            }

            foreach (DataPoint point in s.Points.Where(x => x.X >= left))
            {
                // Math.Round uses banker's rounding, so "zero" here means a value in the range
                // -0.5 to 0.5, both ends included.
                if (Math.Round(former) == 0 && Math.Round(point.Y) != 0)
                {
                    DateTime start = DateTimeAxis.ToDateTime(point.X);
                    DateTime end = DateTimeAxis.ToDateTime(latter);
                    // On the first iteration the point is the rise that the first loop already
                    // marked, and latter still equals left, so that marker is not duplicated.
                    if (latter != left)
                    {
                        this.addMarkerAnnotation(plotModel, end);
                        this.addMarkerAnnotation(plotModel, start);
                    }
                }
                former = point.Y;
                latter = point.X;
            }

            await this.removeImproperlyMarkedSteps(plotModel);

            reloadHelperAnnotations(plotModel);
        }

        /// <summary>
        /// Removes markers around contacts that are too weak to count, and removes the trailing
        /// unpaired marker. The minimum load is one tenth of the patient's body weight, converted
        /// to the axis unit when that unit is imperial.
        /// </summary>
        private async Task removeImproperlyMarkedSteps(PlotModel plotModel)
        {
            Patient patient = await InstanceFactory.GetInstance<ITherapistService>(null).GetPatient(Model.PatientId);

            if (!(plotModel.Series.FirstOrDefault() is LineSeries series))
                return;

            double minImpact = patient.BodyWeight/10;
            string serieYUnit = series.YAxis.Unit;
            if (StaticHelpers.IsUnitImperial(serieYUnit))
            {
                string complementaryUnit = StaticHelpers.GetComplementaryUnit(serieYUnit);
                minImpact = StaticHelpers.ConvertValue(minImpact, complementaryUnit, serieYUnit);
            }
            List<Annotation> annotationsToRemove = new List<Annotation>();
            // A snapshot taken before any removal, so the indices below refer to the markers in
            // the order auto-analysis added them, which is ascending time.
            List<LineAnnotation> lineAnnotations = plotModel.Annotations.Where(x => x is LineAnnotation).Cast<LineAnnotation>().ToList();

            //First annotation is skipped, as it is identifying off-canvas measurement start.
            for (int i = 2; i < lineAnnotations.Count - 1; i += 2)
            {
                // The window between markers i and i+1 is tested, but a failing window drops
                // markers i-1 and i. The earlier start marker then pairs with marker i+1, so the
                // weak contact is folded into the preceding step.
                double stepStartTime = lineAnnotations[i].X;
                double stepEndTime = lineAnnotations[i + 1].X;

                List<DataPoint> dataPointsInThatStep = series.Points.Where(x => x.X >= stepStartTime && x.X <= stepEndTime).ToList();
                if (dataPointsInThatStep.Count > 0)
                {
                    // Fewer than two samples above the minimum load counts as an improper step,
                    // just like a window that contains no samples at all.
                    if (dataPointsInThatStep.Count(x => x.Y > minImpact) < 2)
                    {
                        annotationsToRemove.Add(lineAnnotations[i]);
                        annotationsToRemove.Add(lineAnnotations[i - 1]);
                    }
                }
                else
                {
                    annotationsToRemove.Add(lineAnnotations[i]);
                    annotationsToRemove.Add(lineAnnotations[i - 1]);
                }
            }

            // The count checked here is the snapshot's, taken before removal; an odd count means
            // the last rise never got a closing marker.
            if (lineAnnotations.Count % 2 != 0)
            {
                annotationsToRemove.Add(lineAnnotations.Last());
            }

            foreach (Annotation annotation in annotationsToRemove)
            {
                plotModel.Annotations.Remove(annotation);
            }

            if (lineAnnotations.Count > 1)
            {
                double stepStartTimeFirst = lineAnnotations[0].X;
                double stepEndTimeFirst = lineAnnotations[1].X;

                // Checks the first pair separately, using the maximum load between its two
                // markers.
                double dataPointFirstMax = series.Points.Where(x => x.X >= stepStartTimeFirst && x.X <= stepEndTimeFirst).ToList().Max(x => x.Y);
                if (dataPointFirstMax < minImpact)
                {
                    // Index 1 is removed before index 0 so that the second removal still hits the
                    // first entry rather than a shifted one.
                    plotModel.Annotations.RemoveAt(1);
                    plotModel.Annotations.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Builds both charts before hooking events, because the handlers look up their axes. It
        /// then fills the parent's value panel and restores saved markers for the therapeutic task
        /// whose TimeStarted attribute equals the task's start time in ticks. Any exception, such
        /// as a missing leg element or attribute, is handed to ExceptionHandler, which can leave
        /// the presenter only partly set up.
        /// </summary>
        private void loadData()
        {
            try
            {
                _leftLegPlotModel = generateNewPlotModel(_model.RawData[0], StatisticHelpers.GetName(StatisticCategories.steptestStatisticTypes, (int)SteptestStatisticTypes.timeLineLeftLeg));
                _rightLegPlotModel = generateNewPlotModel(_model.RawData[1], StatisticHelpers.GetName(StatisticCategories.steptestStatisticTypes, (int)SteptestStatisticTypes.timeLineRightLeg));

                addEventHandlersToPlots();
                Parent.CurrentStatisticTypesValues = this.getCurrentStatisticTypesValues();

                if (_model.XMetaData != null)
                {
                    XElement therapeuticTaskXE = _model.XMetaData.Elements("therapeuticTask").FirstOrDefault
                        (e => (long)e.Attribute("TimeStarted") == _model.TherapeuticTask.TimeStarted.Ticks);

                    if (therapeuticTaskXE != null && therapeuticTaskXE.Element("markers") != null)
                    {
                        foreach (XElement el in therapeuticTaskXE.Element("markers").Element("leftLeg").Elements("m"))
                        {
                            // Saved markers are raw DateTime ticks, matching what generateMarkers
                            // writes.
                            DateTime dt = new DateTime((long)el.Attribute("t"));
                            addMarkerAnnotation(_leftLegPlotModel, dt);
                        }

                        foreach (XElement el in therapeuticTaskXE.Element("markers").Element("rightLeg").Elements("m"))
                        {
                            DateTime dt = new DateTime((long)el.Attribute("t"));
                            addMarkerAnnotation(_rightLegPlotModel, dt);
                        }
                        // Rectangles are rebuilt once per chart after all saved markers are added,
                        // not after each marker.
                        reloadHelperAnnotations(_leftLegPlotModel);
                        reloadHelperAnnotations(_rightLegPlotModel);
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex, "ld (amm m)", _model.PatientId, _model.XMetaData);
            }
        }

        /// <summary>
        /// Creates a chart with a value axis "b" and a time axis "d", and converts each sample's
        /// DateTime to the axis double. Both charts take the value unit from the left-leg statistic
        /// type.
        /// </summary>
        private PlotModel generateNewPlotModel(List<DataPointEx> data, string title)
        {
            var model = new PlotModel
            {
                LegendBorderThickness = 0,
                PlotAreaBorderThickness = new OxyThickness(0),
                IsLegendVisible = true,
                PlotAreaBorderColor = OxyColors.LightGray,
                LegendBackground = OxyColor.FromArgb(0, 255, 255, 255),
                LegendPlacement = LegendPlacement.Outside,
                LegendBorder = OxyColors.Black,
                LegendPosition = LegendPosition.TopLeft,
                LegendOrientation = LegendOrientation.Horizontal
            };
            
            // This value overrides the zero thickness set in the initializer above.
            model.PlotAreaBorderThickness = new OxyThickness(1);

            // Range follows the data maximum. For example, with a maximum of 80 the axis runs from
            // -4 to 84 with a major step of 80, so gridlines fall at 0 and 80. The axis is fixed,
            // with zoom and pan off.
            model.Axes.Add(new LinearAxis()
            {
                Key = "b",
                Position = AxisPosition.Right,
                MaximumPadding = 0.1,
                MinimumPadding = 0.1,
                MinorTickSize = 0,
                MajorTickSize = 3,
                IsZoomEnabled = false,
                IsPanEnabled = false,
                FontSize = 9,
                Unit = StatisticHelpers.GetUnit(StatisticCategories.steptestStatisticTypes, (int)SteptestStatisticTypes.timeLineLeftLeg),
                TitleFont = "Segoe UI Light",
                TitleColor = OxyColors.Gray,
                TextColor = OxyColors.Gray,
                TicklineColor = OxyColors.LightGray,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(233, 233, 233),
                MinorGridlineColor = OxyColor.FromRgb(233, 233, 233),
                Maximum = data.Max(point => point.Y) * 1.05,
                Minimum = -0.05 * data.Max(point => point.Y),
                MajorStep = data.Max(point => point.Y)
            });
            // MaximumRange equals the recording's time span, so zooming out never shows more than
            // the whole recording. Only this axis zooms and pans.
            model.Axes.Add(new DateTimeAxis
            {
                StringFormat = "HH:mm",
                IntervalType = DateTimeIntervalType.Seconds,
                IsZoomEnabled = true,
                IsPanEnabled = true,
                MaximumPadding = 0,
                MinimumPadding = 0,
                Key = "d",
                FontSize = 9,
                Angle = -90,
                TextColor = OxyColor.FromRgb(100, 100, 100),
                TicklineColor = OxyColors.LightGray,
                MajorGridlineStyle = LineStyle.Dash,
                MinorGridlineStyle = LineStyle.None,
                MajorGridlineColor = OxyColor.FromRgb(233, 233, 233),
                MinorGridlineColor = OxyColor.FromRgb(233, 233, 233),
                MajorTickSize = 1,
                MinorTickSize = 0.1,
                Position = AxisPosition.Bottom,
                MaximumRange = DateTimeAxis.ToDouble(data.LastOrDefault().X) - DateTimeAxis.ToDouble(data.FirstOrDefault().X)
            });
            
            LineSeries temporarySeries = new LineSeries()
            {
                CanTrackerInterpolatePoints = true,
                XAxisKey = "d",
                YAxisKey = "b",
                Title = title
            };
            foreach (var point in data)
            {
                temporarySeries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(point.X), point.Y));
            }
            
            model.Series.Add(temporarySeries);

            return model;
        }

        /// <summary>
        /// Wires mouse handling and mirrors each time axis's visible range onto the other chart. It
        /// must run after both charts exist. The cast to LinearAxis works because DateTimeAxis
        /// derives from it.
        /// </summary>
        private void addEventHandlersToPlots()
        {
            _leftLegPlotModel.MouseDown += leftLegPlotModel_MouseDown;
            _rightLegPlotModel.MouseDown += _rightLegPlotModel_MouseDown;

            _leftLegPlotModel.MouseUp += _leftLegPlotModel_MouseUp;
            _rightLegPlotModel.MouseUp += rightLegPlotModel_MouseUp;

            _leftLegAxis = _leftLegPlotModel.Axes.FirstOrDefault(x => x.Key == "d") as LinearAxis;
            _rightLegAxis = _rightLegPlotModel.Axes.FirstOrDefault(x => x.Key == "d") as LinearAxis;

            _leftLegAxis.AxisChanged += (s, e) =>
            {
                if (isInternalAxisChange) return;
                isInternalAxisChange = true;
                _rightLegAxis.Zoom(_leftLegAxis.ActualMinimum, _leftLegAxis.ActualMaximum);
                _rightLegPlotModel.InvalidatePlot(false);
                isInternalAxisChange = false;
            };

            _rightLegAxis.AxisChanged += (s, e) =>
            {
                if (isInternalAxisChange) return;
                isInternalAxisChange = true;
                _leftLegAxis.Zoom(_rightLegAxis.ActualMinimum, _rightLegAxis.ActualMaximum);
                _leftLegPlotModel.InvalidatePlot(false);
                isInternalAxisChange = false;
            };

            _leftLegPlotModel.MouseMove += (s, e) =>
            {
                // Converts the pointer's pixel X to a time and refreshes the values shown for both
                // legs at that time.
                Parent.ChartMousePosition = DateTimeAxis.ToDateTime(_leftLegAxis.InverseTransform(e.Position.X));
                Parent.CurrentStatisticTypesValues = this.getCurrentStatisticTypesValues();
            };

            _rightLegPlotModel.MouseMove += (s, e) =>
            {
                Parent.ChartMousePosition = DateTimeAxis.ToDateTime(_rightLegAxis.InverseTransform(e.Position.X));
                Parent.CurrentStatisticTypesValues = this.getCurrentStatisticTypesValues();
            };
        }

        /// <summary>
        /// Both mouse-down handlers write the same shared fields, so only the last press on either
        /// chart is remembered.
        /// </summary>
        private void _rightLegPlotModel_MouseDown(object sender, OxyMouseDownEventArgs e)
        {
            _clickTimer = DateTime.Now.Ticks;
            _buttonClicked = e.ChangedButton;
        }

        /// <summary>
        /// 5,000,000 ticks equal 0.5 s. A left release within that time after the press adds a
        /// marker at the pointer's time, while a longer press, such as a pan drag, adds nothing.
        /// </summary>
        private void _leftLegPlotModel_MouseUp(object sender, OxyMouseEventArgs eArg)
        {
            DateTime position = DateTimeAxis.ToDateTime((
                    (_leftLegPlotModel.Axes.FirstOrDefault(ep => ep.Key == "d") as LinearAxis))
                .InverseTransform(eArg.Position.X));
            if (DateTime.Now.Ticks - _clickTimer <= 5000000 && _buttonClicked == OxyMouseButton.Left)
            {
                this.addMarkerAnnotation(_leftLegPlotModel, position);
                this.reloadHelperAnnotations(_leftLegPlotModel);
            }

            // Clearing the timer makes a release without a fresh press fail the time test.
            _clickTimer = 0;
        }

        private void leftLegPlotModel_MouseDown(object sender, OxyMouseDownEventArgs eArg)
        {
            _clickTimer = DateTime.Now.Ticks;
            _buttonClicked = eArg.ChangedButton;
        }

        private void rightLegPlotModel_MouseUp(object sender, OxyMouseEventArgs eArg)
        {
            DateTime position = DateTimeAxis.ToDateTime(
                    ((_rightLegPlotModel.Axes.FirstOrDefault(ep => ep.Key == "d") as LinearAxis)).InverseTransform(
                        eArg.Position.X));

            if (DateTime.Now.Ticks - _clickTimer <= 5000000 && _buttonClicked == OxyMouseButton.Left)
            {
                addMarkerAnnotation(_rightLegPlotModel, position);
                this.reloadHelperAnnotations(_rightLegPlotModel);
            }

            _clickTimer = 0;
        }

        /// <summary>  
        /// Adds a vertical marker to the plot   
        /// </summary>  
        /// <param name="plotModel"></param>  
        /// <param name="dt">Position to add the marker</param>  
        private void addMarkerAnnotation(PlotModel plotModel, DateTime dt)
        {
            // The "data" tag is how reloadHelperAnnotations and generateMarkers tell markers apart
            // from the step rectangles.
            LineAnnotation la = new LineAnnotation
            {
                Type = LineAnnotationType.Vertical,
                X = DateTimeAxis.ToDouble(dt),
                XAxisKey = "d",
                StrokeThickness = 2,
                Color = OxyColors.Black,
                Tag = "data"
            };

            la.MouseDown += (s, e) =>
            {
                // A non-left press deletes this marker and its partner. The partner is found by
                // position in the annotation list, which follows insertion order rather than time
                // order: index 4 pairs with 5, and index 3 with 2.
                if (e.ChangedButton != OxyMouseButton.Left)
                {
                    int indexOfLineAnnotation = plotModel.Annotations.IndexOf(s as LineAnnotation);
                    int indexOfAnotherLineAnnotation = indexOfLineAnnotation % 2 == 0 ? indexOfLineAnnotation + 1 : indexOfLineAnnotation - 1;

                    Annotation annotationToRemove = null;
                    Annotation anotherAnnotationToRemove = null;

                    // A partner index past the end of the list leaves only the clicked marker to
                    // remove.
                    if (plotModel.Annotations.Count > indexOfLineAnnotation)
                    {
                        annotationToRemove = plotModel.Annotations[indexOfLineAnnotation];
                    }

                    if (plotModel.Annotations.Count > indexOfAnotherLineAnnotation)
                    {
                        anotherAnnotationToRemove = plotModel.Annotations[indexOfAnotherLineAnnotation];
                    }

                    // Both objects are fetched before either is removed, so the first removal
                    // cannot shift the second one's index.
                    if (annotationToRemove != null)
                    {
                        plotModel.Annotations.Remove(annotationToRemove);
                    }

                    if (anotherAnnotationToRemove != null)
                    {
                        plotModel.Annotations.Remove(anotherAnnotationToRemove);
                    }

                    this.reloadHelperAnnotations(plotModel);
                    e.Handled = true;
                    return;
                }

                // A left press thickens the line to show it is grabbed, and mouse-up restores the
                // width of 2.
                la.StrokeThickness = 5;
                plotModel.InvalidatePlot(false);
                e.Handled = true;
            };

            la.MouseMove += (s, e) =>
            {
                // Dragging moves the marker to the pointer's X and redraws the step rectangles on
                // each move.
                DataPoint dp = la.InverseTransform(e.Position);
                la.X = dp.X;
                this.reloadHelperAnnotations(plotModel);
                e.Handled = true;
            };

            la.MouseUp += (s, e) =>
            {
                la.StrokeThickness = 2;
                plotModel.InvalidatePlot(false);
                e.Handled = true;
            };
            plotModel.Annotations.Add(la);
        }

        /// <summary>
        /// Rebuilds all step rectangles from the current markers and updates the parent's flag for
        /// whether either chart has any annotation. Markers are sorted by time and paired 0–1, 2–3,
        /// and so on. For example, markers at 10, 30 and 20 become one rectangle from 10 to 20, and
        /// the marker at 30 stays unpaired.
        /// </summary>
        private void reloadHelperAnnotations(PlotModel plotModel)
        {
            List<RectangleAnnotation> toRemove = new List<RectangleAnnotation>();
            // Old rectangles are collected first and removed afterwards, because the annotation
            // list cannot change while it is being enumerated.
            foreach (RectangleAnnotation annotation in plotModel.Annotations.Where(e => (string)e.Tag == "helper"))
            {
                toRemove.Add(annotation);
            }
            foreach (var annotationToRemove in toRemove)
            {
                plotModel.Annotations.Remove(annotationToRemove);
            }

            List<RectangleAnnotation> toAdd = new List<RectangleAnnotation>();
            IEnumerable<Annotation> dataAnnotations = plotModel.Annotations.Where(x => (string)x.Tag == "data");

            List<LineAnnotation> annotations = new List<LineAnnotation>();
            foreach (Annotation dataAnnotation in dataAnnotations)
            {
                annotations.Add(dataAnnotation as LineAnnotation);
            }

            IOrderedEnumerable<LineAnnotation> orderedAnnotations = annotations.OrderBy(e => e.X);

            for (int i = 0; i < orderedAnnotations.Count(); i++)
            {
                LineAnnotation lineAnnotation = orderedAnnotations.ToArray()[i];
                LineAnnotation nextLineAnnotation = null;

                if (i + 1 < orderedAnnotations.Count())
                {
                    nextLineAnnotation = orderedAnnotations.ToArray()[i + 1];
                }

                if (i % 2 == 0 && nextLineAnnotation != null)
                {
                    toAdd.Add(new RectangleAnnotation
                    {
                        XAxisKey = "d",
                        Fill = OxyColor.Parse(ColorProvider.GetColorString(0, 0, 45)),
                        MinimumX = lineAnnotation.X,
                        MaximumX = nextLineAnnotation.X,
                        StrokeThickness = 0,
                        Tag = "helper",
                        Text = "step",
                        TextRotation = 90
                    });
                }
            }

            foreach (RectangleAnnotation annotationToAdd in toAdd)
            {
                plotModel.Annotations.Add(annotationToAdd);
            }

            plotModel.InvalidatePlot(false);
            // The flag covers both charts, so clearing one chart leaves it true while the other
            // still has annotations.
            Parent.AreThereAnyAnnotations = _leftLegPlotModel.Annotations.Any() || _rightLegPlotModel.Annotations.Any();
        }

        /// <summary>  
        /// Creates a list of the positions of the markers(vertical lines) on a plot (for saving)
        /// </summary>  
        /// <param name="plotModel"></param>  
        private XElement generateMarkers(string legName, PlotModel plotModel)
        {
            // Marker times are written in ascending order, and a time that appears twice is
            // written only once.
            XElement legXE = new XElement(legName);
            List<long> annotationsCol = new List<long>();
            foreach (LineAnnotation la in plotModel.Annotations.Where(e => (string)e.Tag == "data"))
            {
                long annotationPosition = DateTimeAxis.ToDateTime(la.X).Ticks;
                annotationsCol.Add(annotationPosition);
            }

            foreach (long s in annotationsCol.OrderBy(e => e))
            {
                bool exists = legXE.Elements("m").Any(e => (long)e.Attribute("t") == s);
                if (!exists)
                {
                    legXE.Add(new XElement("m", new XAttribute("t", s)));
                }
            }

            return legXE;
        }

        /// <summary>
        /// For each leg, finds the raw sample closest in time to the chart mouse position; on a
        /// tie, Aggregate keeps the later sample. Both values are shown only when the left-leg
        /// match lies within ten sample intervals of the pointer. For example, with samples 10 ms
        /// apart the window is 100 ms. Otherwise both values are null. The method needs at least
        /// two left-leg samples.
        /// </summary>
        public List<StatisticTypeValue> getCurrentStatisticTypesValues()
        {
            List<StatisticTypeValue> statisticTypesValues = new List<StatisticTypeValue>();
            string leftLegStatisticTypeName = StatisticHelpers.GetName(StatisticCategories.steptestStatisticTypes,
                (int)SteptestStatisticTypes.timeLineLeftLeg);
            string leftLegStatisticTypeUnit = StatisticHelpers.GetUnit(StatisticCategories.steptestStatisticTypes,
                (int)SteptestStatisticTypes.timeLineLeftLeg);
            string rightLegStatisticTypeName = StatisticHelpers.GetName(StatisticCategories.steptestStatisticTypes,
                (int)SteptestStatisticTypes.timeLineRightLeg);
            string rightLegStatisticTypeUnit = StatisticHelpers.GetUnit(StatisticCategories.steptestStatisticTypes,
                (int)SteptestStatisticTypes.timeLineRightLeg);

            DataPointEx leftLegPointEx = Model.RawData[0].Aggregate((DataPointEx dp1, DataPointEx dp2)
                                                        => Math.Abs((dp1.X - Parent.ChartMousePosition).Ticks) < Math.Abs((dp2.X - Parent.ChartMousePosition).Ticks) ? dp1 : dp2);

            DataPointEx rightLegPointEx = Model.RawData[1].Aggregate((DataPointEx dp1, DataPointEx dp2)
                                                        => Math.Abs((dp1.X - Parent.ChartMousePosition).Ticks) < Math.Abs((dp2.X - Parent.ChartMousePosition).Ticks) ? dp1 : dp2);

            // The interval is taken from the first two left-leg samples only, and the same window
            // decides for both legs.
            double intervalSize = (Model.RawData[0][1].X - Model.RawData[0][0].X).Ticks;
            if (Math.Abs((Parent.ChartMousePosition - leftLegPointEx.X).Ticks) <= intervalSize * 10)  // if value is closest to point, then it is true, but it is not accurate
            {
                statisticTypesValues.Add(new StatisticTypeValue(leftLegStatisticTypeName, leftLegPointEx.Y, leftLegStatisticTypeUnit));
                statisticTypesValues.Add(new StatisticTypeValue(rightLegStatisticTypeName, rightLegPointEx.Y, rightLegStatisticTypeUnit));
            }
            else
            {
                statisticTypesValues.Add(new StatisticTypeValue(leftLegStatisticTypeName, null, leftLegStatisticTypeUnit));
                statisticTypesValues.Add(new StatisticTypeValue(rightLegStatisticTypeName, null, rightLegStatisticTypeUnit));
            }

            return statisticTypesValues;
        }
        #endregion
    }
}
