/*
 * Shows left and right leg load over a therapy task's time span in an OxyPlot chart. The user can
 * place, drag and remove vertical phase markers, and the presenter turns those markers into
 * per-phase load ratios. The constructor builds the plot and restores markers saved in the model's
 * metadata. Every marker change then calls reloadHelperAnnotations, which rebuilds the shaded
 * phase rectangles from GenerateXMarkers. Markers are annotations tagged "data", phase rectangles
 * are tagged "helper", and both share the time axis keyed "d" with the two series.
 */
using Evvanor.Common.Infrastructure;
using Evvanor.Common.Utility;
using Evvanor.VR.ViewModel.Helpers.Utility;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using OxyPlot.Axes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.Shared;

namespace Evvanor.VR.ViewModel.Helpers.AnalyzeHelpers
{
	public class MultitestAnalyzePresenter : IAnalyzePresenter
	{
		/// <summary>
		/// Gets model.
		/// </summary>
		private AnalyzeMultitestModel _model;
		public AnalyzeMultitestModel Model
		{
			get { return _model; }
			set { _model = value; }
		}

		/// <summary>
		/// Gets plot model.
		/// </summary>
		private PlotModel _plotModel;
		/// <summary>
		/// Wraps the single plot model in a new list on every read, so callers changing the list do
		/// not affect the presenter.
		/// </summary>
		public List<PlotModel> PlotModels
		{
			get { return new List<PlotModel>() { _plotModel }; }
		}

		private AnalyzeTestsViewModel _parent;
		public AnalyzeTestsViewModel Parent
		{
			get { return _parent; }
		}

		private string _leftLegLoadText;
		private string _rightLegLoadText;

		/// <summary>
		/// Parent and model are stored before loadData runs because plot building and the readout
		/// values read both of them.
		/// </summary>
		public MultitestAnalyzePresenter(AnalyzeMultitestModel model, AnalyzeTestsViewModel parent, params string[] translatedTexts)
		{
			_parent = parent;
			_model = model;
			// The legend and readout labels are taken only when exactly two texts are passed, left
			// leg first; otherwise both stay null.
			if (translatedTexts.Count() == 2)
			{
				_leftLegLoadText = translatedTexts[0];
				_rightLegLoadText = translatedTexts[1];
			}
			loadData(model);
		}

		/// <summary>
		/// Serializes the current marker times as &lt;markers&gt; with one &lt;m t="ticks"/&gt; per
		/// distinct time, in ascending order. For example, markers at ticks 300, 100 and 300 give
		/// t=100 then t=300.
		/// </summary>
		public XElement GenerateXMarkers()
		{
			var xMarkers = new XElement("markers");
			var markerTimeUnorderedTicks = new List<long>();
			foreach (var anotation in _plotModel.Annotations.Where(e => (string)e.Tag == "data"))
			{
				var markerTime = DateTimeAxis.ToDateTime(((LineAnnotation)anotation).X);
				var ticks = markerTime.Ticks;
				markerTimeUnorderedTicks.Add(ticks);
			}

			foreach (var ticks in markerTimeUnorderedTicks.OrderBy(e => e))
			{
				// Skips a tick already written, so two markers at the same time produce one
				// element.
				if (!xMarkers.Elements("m").Any(e => (long)e.Attribute("t") == ticks))
				{
					xMarkers.Add(new XElement("m", new XAttribute("t", ticks)));
				}
			}
			return xMarkers;
		}

		/// <summary>
		/// Builds one result row per protocol phase: a therapy index, the left leg's share of the
		/// load, and the number of left-leg segments found for that phase.
		/// </summary>
		public ObservableCollection<ObservableCollection<string>> GenerateResults()
		{
			var markers = GenerateXMarkers();
			var result = new ObservableCollection<ObservableCollection<string>>();

			// The index starts at 500 + 20 × ProtocolId and rises by one per phase. For example,
			// ProtocolId 3 gives 560, 561, 562 for three phases.
			var therapyIndex = 500 + 20 * Model.Protocol.ProtocolId;
			var i = 0;

			foreach (var phase in Model.Protocol.Phases)
			{
				// The phase index i selects, from the marker layout, the segments of samples that
				// belong to this phase for each leg.
				var leftLegPhaseData = Model.RawData.GetPhaseData(GammaPartType.LeftLegLoad, markers, Model.Protocol.PhasesCount, i);
				var rightLegPhaseData = Model.RawData.GetPhaseData(GammaPartType.RightLegLoad, markers, Model.Protocol.PhasesCount, i);

				// if some measure is empty then there was insufficient number of markers
				if (leftLegPhaseData.Count == 0 || rightLegPhaseData.Count == 0)
				{
					throw new EvvanorException("insufficientAmountOfMarkers");
				}
				try
				{
					// calculates the average of the maximum load of each leg in one phase
					var leftLegValue = leftLegPhaseData.Average(e => e.Max(dp => dp.Y));
					var rightLegValue = rightLegPhaseData.Average(e => e.Max(dp => dp.Y));
					// The left share is a percentage of the combined peaks. For example, left 30
					// and right 50 give 100 × 30 / 80 = 37.50.
					var leftLegRatio = 100d * leftLegValue / (leftLegValue + rightLegValue);
					result.Add(new ObservableCollection<string> { therapyIndex.ToString(),
																	leftLegRatio.ToString("0.00"),
																	leftLegPhaseData.Count.ToString() });
				}

				catch
				{
					// Any exception raised during the calculation is reported as misplaced markers
					// instead of its own message.
					throw new EvvanorException("improperlyPlacedMarkers");
				}

				therapyIndex++;
				i++;
			}
			return result;
		}
		/// <summary>
		/// Resets the time axis zoom and pan and redraws without recomputing series data.
		/// </summary>
		public void ResetPlotModel()
		{
			(_plotModel.Axes.FirstOrDefault(ep => ep.Key == "d") as LinearAxis).Reset();
			_plotModel.InvalidatePlot(false);
		}

		public void PerformAutoAnalyze()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Loads the measured data and the stored markers into the Oxyplot model and annotations.
		/// </summary>
		/// <param name="model">The model.</param>
		private void loadData(AnalyzeMultitestModel model)
		{
			// Any failure while building the plot or restoring markers is caught here and passed
			// to ExceptionHandler.Handle with the patient id, serialized protocol and metadata.
			try
			{
				// The plot model is created first because addMarkerAnnotation and
				// reloadHelperAnnotations both work on _plotModel.
				_plotModel = generateNewPlotModel();
				Parent.CurrentStatisticTypesValues = getCurrentValuesBasedOnMousePosition();
				if (model.XMetaData != null)
				{
					// Saved markers are looked up by matching the stored TimeStarted ticks to this
					// task's start time, so metadata for other tasks is ignored.
					var xtherapeuticTask = model.XMetaData.Elements("therapeuticTask")
																			.FirstOrDefault(e => (long)e.Attribute("TimeStarted") == model.TherapeuticTask.TimeStarted.Ticks);
					if (xtherapeuticTask != null && xtherapeuticTask.Element("markers") != null)
					{
						foreach (var xmarker in xtherapeuticTask.Element("markers").Elements("m"))
						{
							var time = new DateTime((long)xmarker.Attribute("t"));
							addMarkerAnnotation(time);
						}
						// Phase rectangles are rebuilt once, after all saved markers are added,
						// instead of after each one.
						reloadHelperAnnotations();
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.Handle(ex, "ld (amm m)", model.PatientId, model.Protocol.Serialize(), model.XMetaData);
			}
		}

		private PlotModel generateNewPlotModel()
		{
			// Builds a fresh plot with a value axis "b" on the right, a time axis "d" at the
			// bottom spanning the task's start to end, and one line series per leg.
			var newModel = new PlotModel()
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
			newModel.MouseDown += plotModel_MouseDown;
			newModel.MouseMove += PlotModel1_MouseMove;
			// This replaces the zero border thickness set in the initializer, so the plot area
			// gets a 1-pixel border.
			newModel.PlotAreaBorderThickness = new OxyThickness(1);
			var yLinearAxis = new LinearAxis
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
				Unit = StatisticHelpers.GetUnit(StatisticCategories.LegLoadAmplitude),
				TitleFont = "Segoe UI Light",
				TitleColor = OxyColors.Gray,
				TextColor = OxyColors.Gray,
				TicklineColor = OxyColors.LightGray,
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot,
				MajorGridlineColor = OxyColor.FromRgb(233, 233, 233),
				MinorGridlineColor = OxyColor.FromRgb(233, 233, 233)
			};
			// The value axis is scaled from the larger peak of the two legs. For example, a peak
			// of 80 gives a range of −4 to 84 and a major step of 80, so gridlines fall at 0 and
			// at the peak.
			var max = Math.Max(Model.RawData.LeftLeg.Max(point => point.Y), Model.RawData.RightLeg.Max(point => point.Y));
			yLinearAxis.Maximum = max * 1.05;
			yLinearAxis.Minimum = -0.05 * max;
			yLinearAxis.MajorStep = max;
			newModel.Axes.Add(yLinearAxis);
			var xAxes = newModel.Axes;
			var xAxis = new DateTimeAxis()
			{
				StringFormat = "HH:mm:ss",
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
				Minimum = DateTimeAxis.ToDouble(Model.TherapeuticTask.TimeStarted),
				Maximum = DateTimeAxis.ToDouble(Model.TherapeuticTask.TimeTo),
			};
			xAxes.Add(xAxis);
			newModel.Series.Add(getLegLoadLineSerie(Model.RawData.LeftLeg, _leftLegLoadText));
			newModel.Series.Add(getLegLoadLineSerie(Model.RawData.RightLeg, _rightLegLoadText));
			return newModel;
		}

		private LineSeries getLegLoadLineSerie(List<DataPointEx> legLoadData, string serieTitle)
		{
			var lineSeries = new LineSeries
			{
				CanTrackerInterpolatePoints = false,
				XAxisKey = "d",
				YAxisKey = "b",
				Title = serieTitle
			};

			foreach (var legLoadMesurement in legLoadData)
			{
				// Sample times are converted to OxyPlot's numeric date values so the points line
				// up with the "d" axis.
				lineSeries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(legLoadMesurement.X), legLoadMesurement.Y));
			}
			return lineSeries;
		}

		private void PlotModel1_MouseMove(object sender, OxyMouseEventArgs e)
		{
			var xAxis = _plotModel.Axes.FirstOrDefault(ep => ep.Key == "d") as LinearAxis;
			// The pointer's pixel X is turned into a time on the chart. The time is stored on the
			// parent before the readout is recomputed, because the readout reads
			// ChartMousePosition.
			Parent.ChartMousePosition = DateTimeAxis.ToDateTime(xAxis.InverseTransform(e.Position.X));
			Parent.CurrentStatisticTypesValues = getCurrentValuesBasedOnMousePosition();
		}

		private void plotModel_MouseDown(object sender, OxyMouseDownEventArgs eArg)
		{
			var xAxis = _plotModel.Axes.FirstOrDefault(ep => ep.Key == "d") as LinearAxis;
			var currentTime = DateTimeAxis.ToDateTime(xAxis.InverseTransform(eArg.Position.X));
			// Only a left click on empty plot area adds a marker.
			if (eArg.ChangedButton == OxyMouseButton.Left)
			{
				addMarkerAnnotation(currentTime);
				reloadHelperAnnotations();
			}
		}

		/// <summary>
		/// Adds a draggable vertical marker tagged "data" at the given time. Its handlers let a
		/// right click remove its whole group, and a left press thicken the line until release.
		/// </summary>
		private void addMarkerAnnotation(DateTime dt)
		{
			var newAnotation = new LineAnnotation()
			{
				Type = LineAnnotationType.Vertical,
				X = DateTimeAxis.ToDouble(dt),
				XAxisKey = "d",
				StrokeThickness = 2,
				Color = OxyColors.Black,
				Tag = "data"
			};
			// Handled is set in every branch so the press is consumed by the marker.
			newAnotation.MouseDown += (s, e) =>
			{
				if (e.ChangedButton != OxyMouseButton.Left)
				{
					// Sorted markers are split into consecutive groups of PhasesCount + 1. For
					// example, with 3 phases, markers 1–4 form one group and markers 5–8 the next.
					// The group holding the clicked marker is removed in full.
					var anotationsPhases = new List<List<Annotation>>();
					var anotationPhase = new List<Annotation>();
					var phasesCount = Model.Protocol.PhasesCount;
					List<Annotation> phaseWithRightClickedAnotation = null;
					foreach (var anotation in _plotModel.Annotations.Where(a => (string)a.Tag == "data").OrderBy(a => ((LineAnnotation)a).X).ToList())
					{
						anotationPhase.Add(anotation);
						if (anotation == s as Annotation)
						{
							phaseWithRightClickedAnotation = anotationPhase;
						}
						if (anotationPhase.Count > phasesCount)
						{
							anotationsPhases.Add(anotationPhase);
							anotationPhase = new List<Annotation>();
						}
					}

					foreach (var anot in phaseWithRightClickedAnotation)
					{
						_plotModel.Annotations.Remove(anot);
					}
					reloadHelperAnnotations();
					e.Handled = true;
				}
				else
				{
					newAnotation.StrokeThickness = 5;
					_plotModel.InvalidatePlot(false);
					e.Handled = true;
				}
			};


			newAnotation.MouseMove += (s, e) =>
			{
				// Dragging moves the marker to the pointer's X and redraws the phase rectangles as
				// it goes.
				newAnotation.X = newAnotation.InverseTransform(e.Position).X;
				reloadHelperAnnotations();
				e.Handled = true;
			};

			newAnotation.MouseUp += (s, e) =>
			{
				newAnotation.StrokeThickness = 2;
				_plotModel.InvalidatePlot(false);
				e.Handled = true;
			};

			_plotModel.Annotations.Add(newAnotation);
		}

		/// <summary>
		/// Removes all "helper" rectangles and creates new ones from the current markers.
		/// Afterwards it reports whether the plot still has any annotations.
		/// </summary>
		private void reloadHelperAnnotations()
		{
			// Helpers are gathered first and removed afterwards, because removing them while
			// enumerating the annotation collection would change it mid-loop.
			var annotationForRemove = new List<RectangleAnnotation>();
			foreach (RectangleAnnotation markerAnotation in _plotModel.Annotations.Where(e => (string)e.Tag == "helper"))
			{
				annotationForRemove.Add(markerAnotation);
			}
			foreach (var item in annotationForRemove)
			{
				_plotModel.Annotations.Remove(item);
			}

			var markersLabelAnotations = new List<RectangleAnnotation>();

			// i represents phase number
			var i = 0;
			// GetMarkers returns, per phase, the start and end tick pairs that the current markers
			// cut out.
			var customMarkers = Model.RawData.GetMarkers(GenerateXMarkers(), Model.Protocol.PhasesCount);
			foreach (var phase in customMarkers)
			{
				// A null phase is skipped, but i still increments, so later phases keep their own
				// name and colour.
				if (phase != null)
				{
					foreach (var kvpair in phase)
					{
						var markerLabelAnotation = new RectangleAnnotation()
						{
							XAxisKey = "d",
							StrokeThickness = 0,
							Fill = OxyColor.Parse(ColorProvider.GetColorString(i,0, 45)),
							Text = Model.Protocol.Phases[i].PhaseNameId,
							TextRotation = 90,
							MinimumX = DateTimeAxis.ToDouble(new DateTime(kvpair.Key)),
							MaximumX = DateTimeAxis.ToDouble(new DateTime(kvpair.Value)),
							Tag = "helper"

						};
						markersLabelAnotations.Add(markerLabelAnotation);
					}
				}
				i++;
			}

			foreach (var annotation in markersLabelAnotations)
			{
				_plotModel.Annotations.Add(annotation);
			}
			_plotModel.InvalidatePlot(false);

			// This counts the remaining "data" markers as well as the new rectangles.
			Parent.AreThereAnyAnnotations = _plotModel.Annotations.Any();
		}

		/// <summary>
		/// Gives the readout for both legs at the current chart pointer time, labelled with the
		/// translated texts.
		/// </summary>
		private List<StatisticTypeValue> getCurrentValuesBasedOnMousePosition()
		{
			var statTypeVals = new List<StatisticTypeValue>();
			var unit = StatisticHelpers.GetUnit(StatisticCategories.LegLoad_LegLoadAvgAmplitude);
			statTypeVals.Add(new StatisticTypeValue(_leftLegLoadText,
				getCurrentLegLoadValueBasedOnMousePosition(Model.RawData.LeftLeg),
				unit));
			statTypeVals.Add(new StatisticTypeValue(_rightLegLoadText,
				getCurrentLegLoadValueBasedOnMousePosition(Model.RawData.RightLeg),
				unit));
			return statTypeVals;
		}

		private double? getCurrentLegLoadValueBasedOnMousePosition(List<DataPointEx> legLoadData)
		{

			// Finds the sample nearest to the pointer by absolute tick distance; on a tie the
			// later sample wins. The list needs at least two samples, because the sampling
			// interval below reads the first two.
			var closesDataPoint = legLoadData.Aggregate((dp1, dp2) =>
			Math.Abs((dp1.X - Parent.ChartMousePosition).Ticks) < Math.Abs((dp2.X - Parent.ChartMousePosition).Ticks)
			? dp1
			: dp2);

			var samplingInterval = legLoadData[1].X - legLoadData[0].X;
			var samplingTicks = (double)samplingInterval.Ticks;

			// A value is shown only within ten sampling intervals of the pointer. For example,
			// samples 10 ms apart give a 100 ms window; beyond that the result is null.
			return Math.Abs((Parent.ChartMousePosition - closesDataPoint.X).Ticks) <= samplingTicks * 10
				? closesDataPoint.Y
				: (double?)null;
		}
	}
}
