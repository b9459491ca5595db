/*
 * Draws one report category of a research as an OxyPlot column chart. Initialize receives a
 * ResearchReportCategoryModel. processPlot then replaces PlotModel with the result of
 * generateNewPlotModel, which reads the category's selected configs and its min and max relative
 * values. The statistic and config update commands call processPlot again after the selection
 * changes. Clicking a config navigates to the config view with a clone of the category. The
 * parameterless constructor builds a sample research and category, selects all comparable
 * statistic types and plots them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Evvanor.VR.Contracts;
using GalaSoft.MvvmLight.Command;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.Contracts.AppTherapist;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using Evvanor.Common.Utility;

namespace Evvanor.VR.ViewModel.AppTherapist
{
	public class ResearchReportCategoryViewModel : BaseViewModel, IViewModel
	{
		#region fields

		bool _isLoadingPlot = false;
		private PlotModel _plotModel;
		private readonly INavigationService navigationService;
		private readonly IDialogService dialogService;
		private readonly ITherapistService therapistService;
		private bool _isBusy;

		private ResearchReportCategoryModel _model;

		#endregion



		#region FAKE

		/// <summary>
		/// Builds sample results by splitting the patient list into equal contiguous blocks, one
		/// per group. For every execution, group and patient it adds one parsed XML result. The
		/// timestamp moves forward by each execution's NextWorkoutDay.
		/// </summary>
		public static ResearchReportCategory FakeResearchReportCategory()
		{
			ResearchReportCategory cat = new ResearchReportCategory(510, 0);

			Research research = ResearchViewModel.FakeResearch();

			int i = 0;

			List<string> patientNames = new List<string>()
			{
				"ann",
				"john",
				"elena",
				"danny",
				"mark",
				"bilbo",
				"frodo",
				"sam",
				"bob",
				"anna",
				"bill",
				"stu",
				"poly",
				"silva"
			};

			List<int> levels = new List<int>() { 30, 29, 19, 25, 35, 39, 32, 33, 29, 38, 32, 39, 28, 27 };

			// Integer division: 14 names over 3 groups gives 4 per group, leaving the last 2 names
			// unused. Zero groups throws DivideByZeroException, and more than 14 groups gives 0
			// per group, so no results are added.
			int numberOfPatientsPerGroup = patientNames.Count / research.GroupsCount;

			DateTime nextExecTime = DateTime.Today.AddMonths(-1);

			Random r = new Random();

			for (int e = 0; e < research.ExecutionsCount; e++)
			{
				for (int g = 0; g < research.GroupsCount; g++)
				{
					for (int f = 0; f < numberOfPatientsPerGroup; f++)
					{
						string groupId = research.ResearchGroups[g].Name;
						// f + perGroup * g indexes the g-th block; names and levels have the same
						// 14 entries, so a patient keeps the same base level in every execution.
						string patientId = patientNames[f + numberOfPatientsPerGroup * g];
						int level = levels[f + numberOfPatientsPerGroup * g];
						// The value grows with execution, group and patient index. Example: level
						// 30, e = 2, g = 1, f = 0 gives 30 + 2*30 + 0 = 90, plus noise;
						// Random.Next(-5, 5) returns -5 to 4.
						int value = level + e * (level * g) + e * (f * 3) + r.Next(-5, 5);

						string resultXml = FakeResearchReportCategoryResults(nextExecTime, value);

						cat.AddResults(XElement.Parse(resultXml), groupId, patientId, e, i);
					}
				}

				// ResearchExecutions must hold at least ExecutionsCount entries, or this indexer
				// throws.
				nextExecTime = nextExecTime.AddDays(research.ResearchExecutions[e].NextWorkoutDay);
			}

			return cat;
		}

		/// <summary>
		/// Writes the timestamp's Ticks into the t attribute and the value as the text of the v
		/// element inside a fixed element structure.
		/// </summary>
		public static string FakeResearchReportCategoryResults(DateTime time, int value)
		{
			return String.Format(@"<CAT_510>
                    <ST_100>
                      <CFG_d3962cb5 ttId='100' cmId='5' htId='WebcamPose' lId='90a5b7b4'>
                        <v t='{0}'>{1}</v>
                      </CFG_d3962cb5>
                    </ST_100>
                  </CAT_510>", time.Ticks, value);
		}

		#endregion



		#region ctors

		/// <summary>
		/// MouseLeaveConfigCommand removes every annotation in this list from the plot and then
		/// empties the list.
		/// </summary>
		List<PointAnnotation> temporaryAnnotations = new List<PointAnnotation>();

		public ResearchReportCategoryViewModel()
			: base()
		{
			dialogService = InstanceFactory.GetInstance<IDialogService>(null);

			Research research = ResearchViewModel.FakeResearch();

			ResearchReportCategory cat = FakeResearchReportCategory();

			// Model must be set before generateNewPlotModel, which reads Model.ReportCategory
			// without a null check.
			Model = new ResearchReportCategoryModel(cat, research);

			PlotModel = generateNewPlotModel();

			foreach (ResearchReportStatisticType stat in Model.ReportCategory.ComparableStatisticTypes)
			{
				stat.IsSelected = true;
			}

			processPlot();
		}

		public ResearchReportCategoryViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
		{
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			this.therapistService = therapistService;

			InitializeCommands();

			RegisterMe<ResearchReportCategoryViewModel>(this);
		}

		#endregion



		#region props

		public string Title
		{
			get
			{
				if (Model != null)
				{
					return Model.ReportCategory.Name;
				}

				return "";
			}
		}

		public string SubTitle
		{
			get
			{
				if (Model != null)
				{
					return Model.Research.Name;
				}

				return "";
			}
		}

		public RelayCommand BackCommand { get; set; }
		public RelayCommand UpdateSelectedStatisticTypesCommand { get; set; }
		public RelayCommand UpdateSelectedConfigsCommand { get; set; }
		public RelayCommand<ResearchReportConfig> MouseEnterConfigCommand { get; set; }
		public RelayCommand<ResearchReportConfig> MouseLeaveConfigCommand { get; set; }
		public RelayCommand<ResearchReportConfig> MouseClickConfigCommand { get; set; }
		public RelayCommand PrintReportCommand { get; set; }

		public bool IsBusy
		{
			get
			{
				return _isBusy;
			}
			set
			{
				_isBusy = value;
				RaisePropertyChanged("IsBusy");
			}
		}

		public ResearchReportCategoryModel Model
		{
			get { return _model; }
			set
			{ 
				_model = value; 
				RaisePropertyChanged("Model");
			}
		}

		/// <summary>
		/// Never returns null: a cleared field is replaced by an empty PlotModel on the next read.
		/// </summary>
		public PlotModel PlotModel
		{
			get
			{
				if (_plotModel == null)
				{
					_plotModel = new PlotModel();
				}

				return _plotModel;
			}
			set
			{
				_plotModel = value;
				RaisePropertyChanged("PlotModel");
			}
		}

		public bool IsAnyStatisticTypeSelected
		{
			get
			{
				if (Model == null)
				{
					return false;
				}

				// Computed with no setter, so callers raise its notification by name after the
				// selection or the model changes.
				return Model.ReportCategory.ComparableStatisticTypes.Any(e => e.IsSelected);
			}
		}

		public int SelectedConfigsCount
		{
			get
			{
				if (Model == null)
				{
					return 0;
				}

				return Model.ReportCategory.SelectedConfigs.Count();
			}
		}

		public bool IsLoadingPlot
		{
			get { return _isLoadingPlot; }
			set
			{
				_isLoadingPlot = value;
				RaisePropertyChanged("IsLoadingPlot");
			}
		}

		/// <summary>
		/// Returns a fixed placeholder when no dialog service exists and empty text without a
		/// model. Otherwise it returns the category type's measure text, falling back to the
		/// generic localized text when that is empty.
		/// </summary>
		public string MeasuredValueInfo
		{
			get
			{
				if (dialogService == null)
				{
					return "Measured value info";
				}

				if (Model == null)
				{
					return "";
				}


				String valueInfo = WebServicesClient.Server.ReportCategory.GetMeasureValueInfo(Model.ReportCategory.CategoryType, dialogService);

				if (!string.IsNullOrEmpty(valueInfo))
				{
					return valueInfo;
				}

				return dialogService.GetText("averageAccuracyInFollowingTasks");
			}
		}

		#endregion



		#region public methods

		/// <summary>
		/// Writes the field directly, so no PlotModel notification is raised; like every call to
		/// generateNewPlotModel it needs Model to be set.
		/// </summary>
		public void OnNavigatingOut()
		{
			_plotModel = generateNewPlotModel();
		}

		public void Initialize(Object param, string visualStateName = null)
		{
			// The computed properties below have no setters, so their notifications are raised by
			// hand once the new model is in place.
			PlotModel = new PlotModel();
			Model = (ResearchReportCategoryModel)param;

			RaisePropertyChanged("IsAnyStatisticTypeSelected");

			processPlot();

			RaisePropertyChanged("IsLoadingPlot");
			RaisePropertyChanged("MeasuredValueInfo");
		}

		#endregion



		#region helper methods

		private void InitializeCommands()
		{
			BackCommand = new RelayCommand(async () =>
			{
				await navigationService.GoBack(Key);
			});


			// Rebuilds the chart from the current selection and refreshes the computed flag that
			// depends on it.
			UpdateSelectedStatisticTypesCommand = new RelayCommand(() =>
			{
				processPlot();
				RaisePropertyChanged("IsAnyStatisticTypeSelected");
			});

			UpdateSelectedConfigsCommand = new RelayCommand(() =>
			{
				processPlot();
				RaisePropertyChanged("IsAnyStatisticTypeSelected");
			});


			MouseEnterConfigCommand = new RelayCommand<ResearchReportConfig>((config) =>
			{
			});


			MouseLeaveConfigCommand = new RelayCommand<ResearchReportConfig>((config) =>
			{
				foreach (PointAnnotation pa in temporaryAnnotations)
				{
					PlotModel.Annotations.Remove(pa);
				}

				temporaryAnnotations.Clear();

				PlotModel.InvalidatePlot(false);
			});


			// Passes a clone of the category, not this view's instance. The catch resets IsBusy on
			// failure, while the try resets it after navigation completes.
			MouseClickConfigCommand = new RelayCommand<ResearchReportConfig>(async (ResearchReportConfig config) =>
			{
				IsBusy = true;

				try
				{
					ResearchReportConfigModel mod = new ResearchReportConfigModel(Model.ReportCategory.Clone(), Model.Research, config);

					await navigationService.AwaitableNavigate("Views/ResearchReportConfigView.xaml", mod, Key);

					IsBusy = false;
				}
				catch
				{
					IsBusy = false;
				}
			});


			PrintReportCommand = new RelayCommand(async () =>
			{
				IsBusy = true;

				IsBusy = false;

				// Navigates with no parameter.
				await navigationService.AwaitableNavigate("Views/PrintOutView.xaml", null, Key);
			});
		}

		/// <summary>
		/// Setting PlotModel to null and then to a fresh model raises two notifications, so the
		/// bound view drops the old plot before showing the new one. The build is synchronous, so
		/// IsLoadingPlot is true only within this call.
		/// </summary>
		private void processPlot()
		{
			IsLoadingPlot = true;

			PlotModel = null;
			PlotModel = generateNewPlotModel();


			IsLoadingPlot = false;
		}

		private PlotModel generateNewPlotModel()
		{
			PlotModel model = new PlotModel()
			{
				PlotAreaBorderThickness = new OxyThickness(0),
				PlotAreaBorderColor = OxyColors.LightGray,
			};

			// Without selected configs the chart is an empty model with no axes, series or
			// annotations.
			if (Model.ReportCategory.SelectedConfigs.Count() == 0)
			{
				return model;
			}


			// Horizontal zero line drawn above the columns; key "b" ties it to the value axis,
			// like the series and the text annotation below.
			LineAnnotation lineAnnotation = new LineAnnotation();
			{
				lineAnnotation.Layer = AnnotationLayer.AboveSeries;
				lineAnnotation.Y = 0;
				lineAnnotation.StrokeThickness = 1;
				lineAnnotation.LineStyle = LineStyle.Solid;
				lineAnnotation.Color = OxyColor.FromRgb(180, 180, 180);
				lineAnnotation.YAxisKey = "b";
			};
			model.Annotations.Add(lineAnnotation);


			LinearAxis valueAxis = new LinearAxis
			{
				Key = "b",
				Position = AxisPosition.Right,
				MaximumPadding = 0.15,
				MinimumPadding = 0.15,
				MinorTickSize = 0,
				MajorTickSize = 3,
				IsZoomEnabled = false,
				IsPanEnabled = false,
				FontSize = 9,
				TitleFont = "Segoe UI Light",
				TitleColor = OxyColors.Gray,
				TextColor = OxyColors.Gray,
				TicklineColor = OxyColors.LightGray,
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot,
				MajorGridlineColor = OxyColor.FromRgb(233, 233, 233),
				MinorGridlineColor = OxyColor.FromRgb(233, 233, 233),
			};
			model.Axes.Add(valueAxis);

			CategoryAxis categoryAxis = new CategoryAxis();
			{
				categoryAxis.LabelField = "Key";
				categoryAxis.TextColor = OxyColors.Gray;
				categoryAxis.FontSize = 10;
				categoryAxis.Angle = -90;
				categoryAxis.MinorStep = 1;
				categoryAxis.TickStyle = TickStyle.None;
				categoryAxis.Key = "columnAxis";
			};
			model.Axes.Add(categoryAxis);





			double maxValue = Model.ReportCategory.MaxRelativeValue;
			double minValue = Model.ReportCategory.MinRelativeValue;

			// Padding is 20% of the summed magnitudes. Example: max 12, min -8 gives 4, so the
			// axis spans -12 to 16 when the check below passes.
			double plotIntend = (Math.Abs(maxValue) + Math.Abs(minValue)) * 0.2;

			double maxAbsValue = Math.Max(Math.Abs(maxValue), Math.Abs(minValue));
			double minAbsValue = Math.Min(Math.Abs(maxValue), Math.Abs(minValue));

			// A fixed range is set only when the extremes differ, neither magnitude is zero and
			// the larger is under 10 times the smaller. Otherwise, e.g. max 50 and min 2, OxyPlot
			// picks the range with the 15% padding set on the axis.
			if (maxValue != minValue && maxAbsValue != 0 && minAbsValue != 0 && maxAbsValue / minAbsValue < 10)
			{
				valueAxis.Maximum = maxValue + plotIntend;
				valueAxis.Minimum = minValue - plotIntend;
			}




			// Flattens groups across all selected configs and executions, sorts them by GroupIndex
			// and buckets them by their execution's index. GroupBy keeps source order, so groups
			// inside each column stay sorted by GroupIndex.
			IEnumerable<IGrouping<int, ResearchReportGroup>> columns = Model.ReportCategory.SelectedConfigs.SelectMany(e => e.Executions).SelectMany(e => e.Groups).OrderBy(e => e.GroupIndex).GroupBy(e => e.Parent.ExecutionIndex);

			// Keyed by GroupId, so a group gets one series that collects its items across all
			// columns.
			Dictionary<string, ColumnSeries> columnSeries = new Dictionary<string, ColumnSeries>();
		

			foreach (IGrouping<int, ResearchReportGroup> column in columns)
			{
				int colIndex = column.Key;

				// Each column is labelled with the localized word and a 1-based execution number.
				categoryAxis.ActualLabels.Add(String.Format("{0} {1}", dialogService.GetText("execution"), colIndex + 1));


				foreach (IGrouping<string, ResearchReportGroup> stack in column.GroupBy(e => e.GroupId))
				{
					ColumnSeries ser = null;

					if (columnSeries.Keys.Contains(stack.Key))
					{
						ser = columnSeries[stack.Key];
					}
					else
					{
						// The label format prints the value with a sign and two decimals followed
						// by a literal percent sign, e.g. 12.5 as "+12.50 %", and zero as "0 %".
						// The fill colour comes from the group index of the stack's first entry.
						ser = new ColumnSeries()
						{
							StrokeThickness = 1,
							Title = stack.Key.ToUpper(),
							StrokeColor = OxyColors.White,
							LabelFormatString = "{0:+0.00 '%';-0.00 '%';'0 %'}",
							LabelPlacement = LabelPlacement.Outside,
							TextColor = OxyColor.FromRgb(50, 50, 50),
							FontSize = 8,
							FillColor = OxyColor.Parse(ColorProvider.GetColorString(stack.First().GroupIndex, 0, 255)),
							YAxisKey = "b",
						};

						columnSeries.Add(stack.Key, ser);

						model.Series.Add(ser);
					}

					// Averages are taken relative to execution 0, and int.MinValue results are
					// dropped from the set.
					IEnumerable<double> columnStackValue = stack.Select(e => e.AvgResultInGroupRelativelyTo(0)).Where(e => e != int.MinValue);

					// Execution 0 gets a label but no item, and so does a stack with no usable
					// values. Otherwise the mean goes at category index colIndex, e.g. values 5
					// and 7 plot as 6.
					if (columnStackValue.Count() > 0 && colIndex > 0)
					{
						ser.Items.Add(new ColumnItem(columnStackValue.Average(), colIndex));
					}
				}
			}


			// Caption anchored at (0, 0) on the value axis. It is rotated -90 when the maximum's
			// magnitude exceeds the minimum's, and 90 otherwise.
			TextAnnotation topLeftAnnotation = new TextAnnotation();
			topLeftAnnotation.Text = String.Format(" ← {0}", dialogService.GetText("relativeValue").ToLower());
			topLeftAnnotation.YAxisKey = "b";
			topLeftAnnotation.TextPosition = new DataPoint(0, 0);
			topLeftAnnotation.TextVerticalAlignment = VerticalAlignment.Middle;
			topLeftAnnotation.TextHorizontalAlignment = HorizontalAlignment.Left;
			topLeftAnnotation.StrokeThickness = 0;
			topLeftAnnotation.FontSize = 10;
			topLeftAnnotation.TextColor = OxyColors.Gray;

			if (Math.Abs(maxValue) > Math.Abs(minValue))
			{
				topLeftAnnotation.TextRotation = -90;
			}
			else
			{
				topLeftAnnotation.TextRotation = 90;
			}

			model.Annotations.Add(topLeftAnnotation);

			return model;
		}

		#endregion



		#region IViewModel methods

		void IViewModel.OnNavigatedBack()
		{
			base.OnNavigatedBack();
		}

		NavigationKeys IViewModel.Key
		{
			get { return base.Key; }
		}
		#endregion
	}

	/// <summary>
	/// Read-only pair of a report category and its research, passed to Initialize as the navigation
	/// parameter.
	/// </summary>
	public class ResearchReportCategoryModel
	{
		#region fields

		private Research _research;
		private ResearchReportCategory _reportCategory;

		#endregion



		#region ctors

		public ResearchReportCategoryModel(ResearchReportCategory reportCategory, Research research)
		{
			_reportCategory = reportCategory;
			_research = research;
		}

		#endregion


		#region props

		public Research Research
		{
			get { return _research; }
		}

		public ResearchReportCategory ReportCategory
		{
			get { return _reportCategory; }
		}

		#endregion
	}
}
