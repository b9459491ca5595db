/*
 * Builds an OxyPlot chart of one workout report and lets the user select a therapeutic task on it.
 * The constructor fixes the time axis to the workout's span, draws each task through a chart
 * wrapper, then layers annotations: a current-time marker, pauses, segment headers, evaluation and
 * configuration boxes, and a selection rectangle. Selection state lives in the wrappers'
 * IsSelected flags. Both SelectTask and mouse clicks change it, and updateSelectedTaskAnnotation
 * then moves the rectangle to match and redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using ACWM = System.Windows.Media;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
	public class MainChartForWorkoutReportModel : MainChartModel
	{
		#region constructors
		public MainChartForWorkoutReportModel(WorkoutReport workoutReport)
		{
			// A null report leaves the chart empty, with no dialog service, no selection rectangle
			// and no mouse handler.
			if (workoutReport == null) return;

			dialogService = InstanceFactory.GetInstance<IDialogService>();

			setPlotTimeSpan(workoutReport);
			populatePlotModelWithData(workoutReport);
			// Annotations are added after the tasks are drawn. This call also creates the
			// selection rectangle that SelectTask and the click handler later move.
			addAnnotations(workoutReport);

            _plotModel.MouseDown += plotModel_MouseDown;
		}
		#endregion constructors
		#region events
		public event EventHandler SelectedTaskChanged;
		#endregion events
		#region fields
		private List<TherapeuticTaskResultsOnMainChart> _therapeuticTasksOnChart;
		private IDialogService dialogService;
		private RectangleAnnotation _selectedTaskAnnotation;
		#endregion fields
		#region properties
		/// <summary>
		/// Created lazily and filled in the report's task order. The LastOrDefault lookups treat
		/// that order as chronological.
		/// </summary>
		private List<TherapeuticTaskResultsOnMainChart> TherapeuticTasksOnChart { get { if (_therapeuticTasksOnChart == null) _therapeuticTasksOnChart = new List<TherapeuticTaskResultsOnMainChart>(); return _therapeuticTasksOnChart; } }
		#endregion properties
		#region methods
		/// <summary>
		/// Picks the last chart task that starts at or before the given task's start. With tasks
		/// starting at 10:00, 10:05 and 10:12, a start of 10:07 selects the 10:05 task. A null
		/// argument matches nothing and returns false. Reselecting the current task also returns
		/// false. Otherwise the previous flag is cleared first, which keeps at most one task
		/// flagged, as both SingleOrDefault calls require.
		/// </summary>
		public bool SelectTask(Evvanor.VR.WebServicesClient._TrainingRoom.TherapeuticTaskResults therapeuticTaskResults)
		{
			var task = TherapeuticTasksOnChart.LastOrDefault(tt => tt.TherapeuticTaskResults.TimeStarted <= therapeuticTaskResults?.TimeStarted);

			var prevSelection = TherapeuticTasksOnChart.SingleOrDefault(tt => tt.IsSelected);
			if(task == null) return false;
			if(task == prevSelection) return false;
			if(prevSelection != null)
				prevSelection.IsSelected = false;

			task.IsSelected = true;

			updateSelectedTaskAnnotation();

			return true;
		}
		#endregion methods
		#region helpers
		private void setPlotTimeSpan(WorkoutReport workoutReport)
		{
			DateTimeAxis.Minimum = DateTimeAxis.ToDouble(workoutReport.WorkoutTimeStarted);
			DateTimeAxis.Maximum = DateTimeAxis.ToDouble(workoutReport.WorkoutTimeTo);
		}
		private void populatePlotModelWithData(WorkoutReport workoutReport)
		{
			foreach(var therapeuticTask in workoutReport.TherapeuticTasks)
			{
				var therapeuticTaskOnChart = new TherapeuticTaskResultsOnMainChart(therapeuticTask, getColorForTherapeuticTask(therapeuticTask), true);
				TherapeuticTasksOnChart.Add(therapeuticTaskOnChart);

				therapeuticTaskOnChart.DrawOnPlotModel(_plotModel);
			}
		}
		private void addAnnotations(WorkoutReport workoutReport)
		{
			_plotModel.Annotations.Add(getCurrentPointInTimeAnnotation(workoutReport));
			addPauseAnnotations(workoutReport);
			addSegmentHeaderAnnotations(workoutReport);
			addEvaluationTaskAnnotations(workoutReport);
			addConfigurationTaskAnnotations(workoutReport);
			addSelectedTaskAnnotation(workoutReport);
		}
		private void addSelectedTaskAnnotation(WorkoutReport workoutReport)
		{
			// Starts with zero width at DateTime.MinValue, outside the axis range, so nothing
			// shows until a task is selected. The fill alpha of 0 leaves only the black outline
			// visible.
			_selectedTaskAnnotation = new RectangleAnnotation(){MinimumY = 2, MaximumY = 101, MinimumX = DateTimeAxis.ToDouble(DateTime.MinValue), MaximumX = DateTimeAxis.ToDouble(DateTime.MinValue)};
			_selectedTaskAnnotation.Fill = OxyColor.FromArgb(0, 200, 200, 200);
			_selectedTaskAnnotation.Stroke = OxyPlot.OxyColors.Black;
			_selectedTaskAnnotation.StrokeThickness = 2;
			_selectedTaskAnnotation.Layer = AnnotationLayer.AboveSeries;

			_plotModel.Annotations.Add(_selectedTaskAnnotation);
		}
		private void addEvaluationTaskAnnotations(WorkoutReport workoutReport)
		{
			foreach(var task in workoutReport.TherapeuticTasks.Where(e => e.TherapeuticTask.TaskType == TherapeuticTaskTypes.Evaluation))
			{
				var evalAnnotation = getBaseSpecialTaskAnnotation(task);
				// Incomplete evaluations get a second text line with a glyph and a red outline and
				// tint, replacing the segment colours.
				evalAnnotation.Text = "eval" + (task.IsIncomplete ? "\n  ⭯" : String.Empty);
				if(task.IsIncomplete)
				{
					evalAnnotation.Stroke = OxyColor.FromArgb(100, 245, 10, 10);
					evalAnnotation.Fill = OxyColor.FromArgb(30, 245, 10, 10);
				}

				_plotModel.Annotations.Add(evalAnnotation);
			}
		}
		private void addConfigurationTaskAnnotations(WorkoutReport workoutReport)
		{
			foreach(var task in workoutReport.TherapeuticTasks.Where(e => e.TherapeuticTask.TaskType == TherapeuticTaskTypes.Configuration))
			{
				var configAnnotation = getBaseSpecialTaskAnnotation(task);
				configAnnotation.Text = "cfg";

				_plotModel.Annotations.Add(configAnnotation);
			}
		}
		private RectangleAnnotationWithTextCollapsing getBaseSpecialTaskAnnotation(TherapeuticTaskResults task)
		{
			// Draws a box from the task's start to its end over the data band (Y 0–101), below the
			// series. The fill reuses the task's segment colour at alpha 30.
			var color = ColorProvider.GetColor(task.SegmentIndex, task.IndexInParentingCollection);
			return new RectangleAnnotationWithTextCollapsing()
			{
				MinimumY = 0,
				MaximumY = 101,
				MinimumX = DateTimeAxis.ToDouble(task.TimeStarted),
				MaximumX = DateTimeAxis.ToDouble(task.TimeTo),
				Stroke = OxyColor.Parse(ColorProvider.GetColorString(task.SegmentIndex, task.IndexInParentingCollection, 100)),
				Fill = OxyColor.FromArgb(30, color.R, color.G, color.B),
				TextVerticalAlignment = VerticalAlignment.Middle,
				TextHorizontalAlignment = HorizontalAlignment.Center,
				TextColor = OxyColors.Gray,
				StrokeThickness = 2,
				Layer = AnnotationLayer.BelowSeries,
				TextPadding = 2,
			};
		}
		private void addSegmentHeaderAnnotations(WorkoutReport workoutReport)
		{
			foreach(var segment in workoutReport.Segments)
			{
				var segmentAnnotation = new RectangleAnnotationWithTextCollapsing()
				{
					MinimumY = 102,
					MaximumY = 124,
					MinimumX = DateTimeAxis.ToDouble(segment.Start),
					MaximumX = DateTimeAxis.ToDouble(segment.End),
					TextColor = OxyColors.White,
					StrokeThickness = 0.5,
					Stroke = OxyColors.White,
					Font = "Segoe UI Light",
					FontSize = 9,
					TextPadding = 1,
				};

				switch(segment.Type)
				{
					case WorkoutSegment.SegmentTypes.Base:
						segmentAnnotation.Fill = OxyColor.Parse(ColorProvider.GetColorString(segment.Index, 0));
						// Segment indexes are zero-based, so index 0 is labelled "segment 1" with
						// the localized word lowercased. A segment type not listed here gets no
						// fill and no text.
						segmentAnnotation.Text = $"{dialogService.GetText("segment").ToLower()} {segment.Index + 1}";
						break;
					case WorkoutSegment.SegmentTypes.Evaluation:
						segmentAnnotation.Fill = OxyColor.FromRgb(150, 150, 150);
						segmentAnnotation.Text = "eval";
						break;
					case WorkoutSegment.SegmentTypes.Configuration:
						segmentAnnotation.Fill = OxyColor.FromRgb(100, 100, 100);
						segmentAnnotation.Text = "cfg";
						break;
				}

				_plotModel.Annotations.Add(segmentAnnotation);
			}
		}
		private void addPauseAnnotations(WorkoutReport workoutReport)
		{
			foreach(var pauseAnnotation in PauseAnnotation.GetPauseAnnotations(workoutReport))
			{
				// Pauses are clipped to the 0–100 data range, so they do not cover the header
				// band.
				pauseAnnotation.SetYAxisRange(0, 100);
				_plotModel.Annotations.Add(pauseAnnotation);
			}
		}
		private OxyColor getColorForTherapeuticTask(TherapeuticTaskResults therapeuticTaskResults)
		{
			var color = OxyColor.Parse(ColorProvider.GetColorString(therapeuticTaskResults.SegmentIndex, therapeuticTaskResults.IndexInParentingCollection));
			// Tasks flagged as modified are drawn at alpha 80 instead of 200, which makes them
			// fainter. A task only counts as modified once the report is no longer running.
			return OxyColor.FromArgb(wasTherapeuticTaskModified(therapeuticTaskResults) ? (byte)80 : (byte)200, color.R, color.G, color.B);
		}
		private bool wasTherapeuticTaskModified(Evvanor.VR.WebServicesClient._TrainingRoom.TherapeuticTaskResults therapeuticTaskResults)
		{
			return !therapeuticTaskResults.WorkoutReport.IsRunning && therapeuticTaskResults.WasModified;
		}
		private void updateSelectedTaskAnnotation()
		{
			var selectedTask = TherapeuticTasksOnChart.SingleOrDefault(tt => tt.IsSelected);
			if(selectedTask == null)
			{
				// With no selection, the rectangle collapses back to zero width at
				// DateTime.MinValue, which hides it.
				_selectedTaskAnnotation.MinimumX = _selectedTaskAnnotation.MaximumX = DateTimeAxis.ToDouble(DateTime.MinValue);
			}
			else
			{
				_selectedTaskAnnotation.MinimumX = DateTimeAxis.ToDouble(selectedTask.TherapeuticTaskResults.TimeStarted);
				_selectedTaskAnnotation.MaximumX = DateTimeAxis.ToDouble(selectedTask.TherapeuticTaskResults.TimeTo);
			}
			// Passing true makes OxyPlot redraw the plot so the moved rectangle appears.
			_plotModel.InvalidatePlot(true);
		}
		private void plotModel_MouseDown(object sender, OxyMouseDownEventArgs e)
		{
			// Converts the click's screen position to a time on the axis and ignores the Y value.
			// A click before the first task's start finds no task and does nothing.
			var dt = DateTimeAxis.ToDateTime(DateTimeAxis.InverseTransform(e.Position.X, e.Position.Y, DateTimeAxis).X);
			var newlySelectedTask = TherapeuticTasksOnChart.LastOrDefault(tt => tt.TherapeuticTaskResults.TimeStarted <= dt);
			if(newlySelectedTask == null) return;

			// The event fires only when the selection actually changed. The task results object is
			// passed as the sender.
			if(SelectTask(newlySelectedTask.TherapeuticTaskResults))
				SelectedTaskChanged?.Invoke(newlySelectedTask.TherapeuticTaskResults, EventArgs.Empty);
		}
		#endregion helpers
	}
}
