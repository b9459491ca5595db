/*
 * Builds a live preview of a path-shaped parameter (a sinusoid, square or trapezoid wave) and lets
 * the user step its timing values with commands. Each +/- command clamps one field of the shared
 * ParamPathConfiguration to the range 1–10. It then calls UpdatePresetSelection, signals
 * MaxBorderSize (whose getter can also shrink the transition and return times) and rebuilds the
 * OxyPlot model. The model always holds a waveform LineSeries followed by a translucent AreaSeries
 * band around it. Both axes are rotated by PlotRotation when the task is horizontal. The three
 * IsGraph* flags act as a radio group: only setting one to true writes TypeGraph and redraws.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight.Command;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Linq;
using Server = Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.AppTherapist
{
	public class ParamPathConfigurationViewModel : ParamViewModel, IViewModel
	{
		private RelayCommand _backCommand;
		private INavigationService navigationService;
		private IDialogService dialogService;
		private ITherapistService therapistService;

		#region Constructors

		/// <summary>
		/// Fills Model with a sample parameter using fixed values and leaves the services and all
		/// commands null, so this instance can only render the plot and cannot navigate or edit.
		/// </summary>
		public ParamPathConfigurationViewModel()
		{
			this.Model = new ParamModel()
			{
				IsModificationsAllowed = true,
				Parameter = new ParamPathConfiguration() { TypeGraph = GraphType.Senudoids, SinusoidPeriod = 5f, ATime = 10f, ReturnTime = 10f, BTime = 10f, TransitionTime = 10f, Parent = new Server.TherapeuticTask(new Server.WorkoutSegment(new Server.WorkoutTemplate(), new Server.Device(Server.HardwareType.VirtualRealityDevice), new Guid()), 174, 7, -1, -1, null) }
			};
		}

		/// <summary>
		/// Commands are created here and nowhere else. Model is not set by this constructor, so
		/// Param falls back to a default instance until Initialize runs.
		/// </summary>
		public ParamPathConfigurationViewModel(INavigationService navigationService, IDialogService dialogService,
			ITherapistService therapistService)
		{
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			this.therapistService = therapistService;

			InitializeCommands();
			RegisterMe(this);
		}

		#endregion

		#region Commands

		public RelayCommand SelectPresetCommand { get; set; }

		#endregion

		#region Vars

		/// <summary>
		/// When _plot is null, the getter builds a fresh model on every read without storing it. A
		/// non-null _plot (set through this property or by OnNavigatingOut) is returned as is until
		/// it is replaced.
		/// </summary>
		public PlotModel Plot
		{
			get { return _plot ?? generatePlotModel(); }
			set 
			{ _plot = value;
				RaisePropertyChanged("Plot"); 
			}
		}

		/// <summary>
		/// Setting false only records the value. Setting true also switches Param.TypeGraph and
		/// redraws, so clearing the other two flags is left to the caller, as Initialize and
		/// SelectPresetCommand do.
		/// </summary>
		public bool IsGraphSinusoid
		{
			get { return _isGraphSinusoid; }
			set 
			{
				if (value == _isGraphSinusoid)
				{
					return;
				}

				_isGraphSinusoid = value;

				if (value)
				{
					Param.TypeGraph = GraphType.Senudoids;
					Plot = generatePlotModel();
					UpdatePresetSelection();
				}

				RaisePropertyChanged("IsGraphSinusoid");
			}
		}

		/// <summary>
		/// Also signals MaxBorderSize, because that property returns a different limit only in
		/// square mode.
		/// </summary>
		public bool IsGraphSquare
		{
			get { return _isGraphSquare; }
			set 
			{ 
				if (value == _isGraphSquare)
				{
					return;
				}

				_isGraphSquare = value;

				if (value)
				{
					Param.TypeGraph = GraphType.Square;
					Plot = generatePlotModel();
					UpdatePresetSelection();
				}

				RaisePropertyChanged("MaxBorderSize");
				RaisePropertyChanged("IsGraphSquare"); 
			}
		}

		public bool IsGraphTrapezoid
		{
			get { return _isGraphTrapezoid; }
			set 
			{
				if (value == _isGraphTrapezoid)
				{
					return;
				}

				_isGraphTrapezoid = value;

				if (value)
				{
					Param.TypeGraph = GraphType.Trapezois;
					Plot = generatePlotModel();
					UpdatePresetSelection();
				}


				RaisePropertyChanged("IsGraphTrapezoid"); 
			}
		}

		/// <summary>
		/// The ?? binds tighter than ?:, so a missing Param counts as not horizontal and yields 0.
		/// A horizontal task yields 90, which generatePlotModel applies as -90 to every axis angle.
		/// </summary>
		public int PlotRotation
		{
			get
			{
				return Param?.IsTaskHorizontal ?? false ? 90 : 0;
			}
		}

		public bool IsRotated
		{
			get
			{
				return PlotRotation != 0;
			}
		}
		/// <summary>
		/// Clears the plot and the parameter before awaiting navigation. Anything that reads Param
		/// afterwards gets a throwaway default instance.
		/// </summary>
		public override RelayCommand BackCommand
		{
			get { return _backCommand ?? (_backCommand = new RelayCommand(async () => { Plot = null; Model.Parameter = null; await navigationService.GoBack(Key); })); }
		}
		public RelayCommand RefreshModelCommand { get; set; }

		public RelayCommand AddPeriodCommand { get; set; }
		public RelayCommand SubstractPeriodCommand { get; set; }

		public RelayCommand AddBTimeCommand { get; set; }
		public RelayCommand SubstractBTimeCommand { get; set; }

		public RelayCommand AddATimeCommand { get; set; }
		public RelayCommand SubstractATimeCommand { get; set; }

		public RelayCommand AddTransitionTimeCommnad { get; set; }
		public RelayCommand SubstractTransitionTimeCommand { get; set; }

		public RelayCommand AddReturnTimeCommand { get; set; }
		public RelayCommand SubstractReturnTimeCommand { get; set; }

		public RelayCommand AddBorderWidthCommand { get; set; }
		public RelayCommand SubstractBorderWidthCommand { get; set; }

		#endregion

		#region Properties

		/// <summary>
		/// When Model or its Parameter is null, a new default ParamPathConfiguration is returned on
		/// each call. Values written through it are therefore not kept. The result is null only
		/// when Parameter is of another type.
		/// </summary>
		private ParamPathConfiguration Param
		{
			get
			{
				return Model != null && Model.Parameter != null ? Model.Parameter as ParamPathConfiguration : new ParamPathConfiguration();
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Writes the field rather than the Plot property, so no PropertyChanged is raised and the
		/// next read of Plot returns this prebuilt model instead of building one.
		/// </summary>
		public void OnNavigatingOut()
		{
			//після виходу зі сторінки ми зберігаємо результат задоданих параметрів в зрізерве для того щоб відображення графіку могло бути швидким. 
			_plot = generatePlotModel(); 
		}

		/// <summary>
		/// The plot is built once here, and again by whichever flag setter changes to true. A flag
		/// already true from an earlier call does not fire again, because the setters ignore
		/// unchanged values.
		/// </summary>
		public void Initialize(object parameter, string visualStateName = null)
		{
			base.Initialize(parameter, visualStateName);
			Plot = generatePlotModel();

			IsGraphSinusoid = Param.TypeGraph == GraphType.Senudoids;
			IsGraphSquare = Param.TypeGraph == GraphType.Square;
			IsGraphTrapezoid = Param.TypeGraph == GraphType.Trapezois;

			RaisePropertyChanged("PlotRotation");
			RaisePropertyChanged("IsRotated");
		}

		/// <summary>
		/// Reading this property has a side effect in square mode: it lowers TransitionTime and
		/// ReturnTime so that neither exceeds min(ATime, BTime). The clamp happens only when
		/// something reads the property, such as a binding reacting to the MaxBorderSize
		/// notification.
		/// </summary>
		public float MaxBorderSize
		{
			get
			{

				// Outside square mode the limit is the same 10 the +/- commands use as their upper
				// bound.
				if (Param == null || Param.TypeGraph != GraphType.Square)
					return 10;

				// Example: ATime 4, BTime 6 gives 4, so a TransitionTime of 7 becomes 4 and a
				// ReturnTime of 3 stays 3. This keeps the square band edges, offset by half of
				// each time, inside the phases they border.
				float newVal = Math.Min(Param.BTime, Param.ATime);
				Param.TransitionTime = Param.TransitionTime > newVal ? newVal : Param.TransitionTime;
				Param.ReturnTime = Param.ReturnTime > newVal ? newVal : Param.ReturnTime;

				return newVal;
			}
		}

		#endregion

		#region Helpers

		private void InitializeCommands()
		{
			// Redraws from the current parameter values without changing any of them.
			RefreshModelCommand = new RelayCommand(() =>
			{
				UpdatePresetSelection();
				RaisePropertyChanged("MaxBorderSize");
				Plot = generatePlotModel();
			});

			// Re-syncs the radio flags from Param.TypeGraph after it has been changed elsewhere.
			// The flag that becomes true reassigns the same type and redraws.
			SelectPresetCommand = new RelayCommand(() => 
			{
				IsGraphSinusoid = Param.TypeGraph == GraphType.Senudoids;
				IsGraphSquare = Param.TypeGraph == GraphType.Square;
				IsGraphTrapezoid = Param.TypeGraph == GraphType.Trapezois;
			});
			// Adds 1 but never goes above 10. Example: 9.5 becomes 10 because 10.5 exceeds the
			// cap. These commands require Model.Parameter to be a ParamPathConfiguration, since
			// they do not go through Param.
			AddPeriodCommand = new RelayCommand(() =>
			{
				(Model.Parameter as ParamPathConfiguration).SinusoidPeriod = (Model.Parameter as ParamPathConfiguration).SinusoidPeriod + 1 <= 10 ? (Model.Parameter as ParamPathConfiguration).SinusoidPeriod + 1 : 10;
				UpdatePresetSelection();
				RaisePropertyChanged("MaxBorderSize");
				Plot = generatePlotModel();
			});

			// Subtracts 1 but never goes below 1. Example: 1.5 becomes 1. This floor also keeps
			// the sinusoid frequency 1 / SinusoidPeriod finite.
			SubstractPeriodCommand = new RelayCommand(() =>
			{
				(Model.Parameter as ParamPathConfiguration).SinusoidPeriod = (Model.Parameter as ParamPathConfiguration).SinusoidPeriod - 1 >= 1 ? (Model.Parameter as ParamPathConfiguration).SinusoidPeriod - 1 : 1;
				UpdatePresetSelection();
				RaisePropertyChanged("MaxBorderSize");
				Plot = generatePlotModel();
			});

			// The A and B time commands follow the same 1–10 clamp as the period. In square mode,
			// raising MaxBorderSize after a decrease can also cut the transition and return times.
			AddBTimeCommand = new RelayCommand(() =>
			{
				(Model.Parameter as ParamPathConfiguration).BTime = (Model.Parameter as ParamPathConfiguration).BTime + 1 <= 10 ? (Model.Parameter as ParamPathConfiguration).BTime + 1 : 10;
				UpdatePresetSelection();
				RaisePropertyChanged("MaxBorderSize");
				Plot = generatePlotModel();
			});

			SubstractBTimeCommand = new RelayCommand(() =>
			{
				(Model.Parameter as ParamPathConfiguration).BTime = (Model.Parameter as ParamPathConfiguration).BTime - 1 >= 1 ? (Model.Parameter as ParamPathConfiguration).BTime - 1 : 1;
				UpdatePresetSelection();
				RaisePropertyChanged("MaxBorderSize");
				Plot = generatePlotModel();
			});

			AddATimeCommand = new RelayCommand(() =>
			{
				(Model.Parameter as ParamPathConfiguration).ATime = (Model.Parameter as ParamPathConfiguration).ATime + 1 <= 10 ? (Model.Parameter as ParamPathConfiguration).ATime + 1 : 10;
				UpdatePresetSelection();
				RaisePropertyChanged("MaxBorderSize");
				Plot = generatePlotModel();
			});

			SubstractATimeCommand = new RelayCommand(() =>
			{
				(Model.Parameter as ParamPathConfiguration).ATime = (Model.Parameter as ParamPathConfiguration).ATime - 1 >= 1 ? (Model.Parameter as ParamPathConfiguration).ATime - 1 : 1;
				UpdatePresetSelection();
				RaisePropertyChanged("MaxBorderSize");
				Plot = generatePlotModel();
			});

			// Transition and return times are stepped within 1–10 here. In square mode the
			// MaxBorderSize read can then pull them back down to min(ATime, BTime).
			AddTransitionTimeCommnad = new RelayCommand(() =>
			{
				(Model.Parameter as ParamPathConfiguration).TransitionTime = (Model.Parameter as ParamPathConfiguration).TransitionTime + 1 <= 10 ? (Model.Parameter as ParamPathConfiguration).TransitionTime + 1 : 10;
				UpdatePresetSelection();
				RaisePropertyChanged("MaxBorderSize");
				Plot = generatePlotModel();
			});

			SubstractTransitionTimeCommand = new RelayCommand(() =>
			{
				(Model.Parameter as ParamPathConfiguration).TransitionTime = (Model.Parameter as ParamPathConfiguration).TransitionTime - 1 >= 1 ? (Model.Parameter as ParamPathConfiguration).TransitionTime - 1 : 1;
				UpdatePresetSelection();
				RaisePropertyChanged("MaxBorderSize");
				Plot = generatePlotModel();
			});

			AddReturnTimeCommand = new RelayCommand(() =>
			{
				(Model.Parameter as ParamPathConfiguration).ReturnTime = (Model.Parameter as ParamPathConfiguration).ReturnTime + 1 <= 10 ? (Model.Parameter as ParamPathConfiguration).ReturnTime + 1 : 10;
				UpdatePresetSelection();
				RaisePropertyChanged("MaxBorderSize");
				Plot = generatePlotModel();
			});

			SubstractReturnTimeCommand = new RelayCommand(() =>
			{
				(Model.Parameter as ParamPathConfiguration).ReturnTime = (Model.Parameter as ParamPathConfiguration).ReturnTime - 1 >= 1 ? (Model.Parameter as ParamPathConfiguration).ReturnTime - 1 : 1;
				UpdatePresetSelection();
				RaisePropertyChanged("MaxBorderSize");
				Plot = generatePlotModel();
			});
		}

		/// <summary>
		/// Returns a new model each call and never touches _plot. In every case, series index 0 is
		/// the waveform and index 1 is its band.
		/// </summary>
		private PlotModel generatePlotModel()
		{
			var tmpModel = new PlotModel();
			tmpModel.PlotAreaBackground = OxyColors.White;

			// There is no default branch, so any other TypeGraph value yields a white plot with no
			// series or axes.
			switch (Param.TypeGraph)
			{
				case GraphType.Senudoids:
					// The x axis stops at twice the period, which is exactly one full sine cycle,
					// because generateSin completes a cycle every 2 × SinusoidPeriod.
					LinearAxis xSinAxis = new LinearAxis()
					{
						Position = AxisPosition.Bottom,
						IsAxisVisible = false,
						MajorGridlineStyle = LineStyle.None,
						MinorGridlineStyle = LineStyle.None,
						IsZoomEnabled = false,
						Minimum = 0,
						Maximum = Param.SinusoidPeriod * 2,
						MaximumPadding = 0,
						MinimumPadding = 0,
						Key = "x",
						Angle = -PlotRotation
					};

					// The range -10 to 110 leaves a margin around the 0–100 waveform and its ±1
					// band.
					LinearAxis ySinAxis = new LinearAxis()
					{
						Position = AxisPosition.Left,

						Minimum = -10,
						Maximum = 110,
						Key = "y",
						Angle = -PlotRotation,
						Unit = "%",
						IsAxisVisible = false,
					};
					tmpModel.Series.Add(generateSin());
					// Reads Series[0], so generateSin must be added first.
					tmpModel.Series.Add(generateAreaForSin((LineSeries)tmpModel.Series[0], 1));
					tmpModel.Axes.Add(xSinAxis);
					tmpModel.Axes.Add(ySinAxis);
					break;
				case GraphType.Trapezois:
					// The range is two cycles plus one tenth of a cycle. Example: A=B=T=R=10 gives
					// a cycle of 40 and a maximum of 88. The extra 10 units of tail in the series
					// run past this and are clipped.
					LinearAxis xTrapezoidAxis = new LinearAxis()
					{
						Position = AxisPosition.Bottom,

						MajorGridlineStyle = LineStyle.None,
						MinorGridlineStyle = LineStyle.None,
						IsZoomEnabled = false,
						Minimum = 0,
						Maximum = (Param.BTime + Param.ATime + Param.TransitionTime + Param.ReturnTime) * 2 + (Param.BTime + Param.ATime + Param.TransitionTime + Param.ReturnTime) / 10,
						MaximumPadding = 0,
						MinimumPadding = 0,
						Key = "x",
						Angle = -PlotRotation
					};

					LinearAxis yTrapezoidAxis = new LinearAxis()
					{
						Position = AxisPosition.Left,

						Minimum = -10,
						Maximum = 110,
						Key = "y",
						Angle = -PlotRotation,
						Unit = "%",
						FractionUnit = 0.01,
						FormatAsFractions = true,
						IsAxisVisible = false
					};
					tmpModel.Series.Add(generateTrapezoid());
					tmpModel.Series.Add(generateAreaForTrapezoid(1));
					tmpModel.Axes.Add(xTrapezoidAxis);
					tmpModel.Axes.Add(yTrapezoidAxis);
					break;
				case GraphType.Square:
                    // Same layout as the trapezoid axis, with a cycle of A + B. Example: A=B=10
                    // gives a maximum of 42.
                    LinearAxis xSquerAxis = new LinearAxis()
                    {
                        Position = AxisPosition.Bottom,

                        MajorGridlineStyle = LineStyle.None,
                        MinorGridlineStyle = LineStyle.None,
                        IsZoomEnabled = false,
                        Minimum = 0,
                        Maximum = (Param.BTime + Param.ATime) * 2 + (Param.BTime + Param.ATime) / 10,
                        MaximumPadding = 0,
                        MinimumPadding = 0,
                        Key = "x",
						Angle = -PlotRotation
					};

					LinearAxis ySquerAxis = new LinearAxis()
					{
						Position = AxisPosition.Left,

						Minimum = -10,
						Maximum = 110,
						Key = "y",
						Angle = -PlotRotation,
						Unit = "%",
						FractionUnit = 0.01,
						FormatAsFractions = true,
						IsAxisVisible = false
					};
					tmpModel.Series.Add(generateSquer());
					tmpModel.Series.Add(generateAreaForSquer(1));
					tmpModel.Axes.Add(xSquerAxis);
					tmpModel.Axes.Add(ySquerAxis);
					break;
			}

			return tmpModel;

		}

		private LineSeries generateSin()
		{
			var tmpSerias = new LineSeries();

			tmpSerias.XAxisKey = "x";
			tmpSerias.YAxisKey = "y";

			// With this frequency, sin(x·π/period) completes a cycle every 2 × period units.
			// Example: period 5 peaks at x=2.5 and repeats at x=10.
			float frequency = 1 / Param.SinusoidPeriod;
			float amplitude = 100;
			float verticalOffset = amplitude / 2;

					
			// Samples run 2 units past the visible axis in steps of 0.1, so the line reaches the
			// right edge. The amplitude and offset map the wave onto 0–100.
			for (double x = 0; x < Param.SinusoidPeriod * 2 + 2; x += 0.1)
				tmpSerias.Points.Add(new DataPoint(x, ((amplitude / 2) * Math.Sin(x * frequency * Math.PI) + verticalOffset)));

			return tmpSerias;
		}

		private LineSeries generateSquer()
		{
			var tmpSerias = new LineSeries();

			tmpSerias.XAxisKey = "x";
			tmpSerias.YAxisKey = "y";

			float bTime = Param.BTime;
			float aTime = Param.ATime;
			float amplitude = 100;
			float offset = 0;

			// Two periods: low for A, a vertical rise, high for B, then repeat. Example: A=3, B=5
			// gives x = 0, 3, 3, 8, 8, 11, 11, 16, 16, 26.
			tmpSerias.Points.Add(new DataPoint(0, offset));
			tmpSerias.Points.Add(new DataPoint(aTime, offset));
			tmpSerias.Points.Add(new DataPoint(aTime, amplitude));
					
						
			tmpSerias.Points.Add(new DataPoint(bTime + aTime, amplitude));
			tmpSerias.Points.Add(new DataPoint(bTime + aTime, offset));

			tmpSerias.Points.Add(new DataPoint(2 * aTime + bTime, offset));
			tmpSerias.Points.Add(new DataPoint(2 * aTime + bTime, amplitude));

			tmpSerias.Points.Add(new DataPoint(2 * (bTime + aTime), amplitude));
			tmpSerias.Points.Add(new DataPoint(2 * (bTime + aTime), offset));

			// A flat tail of 10 units after the second period.
			tmpSerias.Points.Add(new DataPoint(2 * (bTime + aTime) + 10, offset));

			return tmpSerias;
		}

		private LineSeries generateTrapezoid()
		{
			var tmpSerias = new LineSeries();

			tmpSerias.XAxisKey = "x";
			tmpSerias.YAxisKey = "y";

			float bTime = Param.BTime;
			float aTime = Param.ATime;
			float transitionTime = Param.TransitionTime;
			float returnTime = Param.ReturnTime;
			float amplitude = 100;
			float offset = 0;

			// Each period is low for A, ramps up over T, stays high for B and ramps down over R.
			// Example: A=2, T=1, B=3, R=1 gives a first period ending at 7 and a second period
			// ending at 14.
			tmpSerias.Points.Add(new DataPoint(0, offset));
			tmpSerias.Points.Add(new DataPoint(aTime, offset));
			tmpSerias.Points.Add(new DataPoint(aTime + transitionTime, amplitude));

			tmpSerias.Points.Add(new DataPoint(aTime + transitionTime + bTime, amplitude));
			tmpSerias.Points.Add(new DataPoint(aTime + transitionTime + bTime + returnTime, offset));

			tmpSerias.Points.Add(new DataPoint(2 * aTime + bTime + transitionTime + returnTime, offset));
			tmpSerias.Points.Add(new DataPoint(2 * aTime + bTime + 2 * transitionTime + returnTime, amplitude));
			tmpSerias.Points.Add(new DataPoint(2 * (bTime + aTime + transitionTime) + returnTime, amplitude));
			tmpSerias.Points.Add(new DataPoint(2 * (bTime + aTime + returnTime + transitionTime), offset));

			tmpSerias.Points.Add(new DataPoint(2 * (bTime + aTime + returnTime + transitionTime) + 10, offset));

			return tmpSerias;
		}

		/// <summary>
		/// Метод отримує на вхід графік Ls та товщину, та на основі цих данних створює кордони для вхідного графіка. 
		/// </summary>
		/// <param name="ls">вхідний графік</param>
		/// <param name="thicknes">товщина кордонів</param>
		/// <returns></returns>
		private AreaSeries generateAreaForSin(LineSeries ls, float thicknes)
		{
			// The band follows the given line point by point, Points at y + thicknes and Points2
			// at y − thicknes, so it only widens vertically.
			var tmpSerias = new AreaSeries();
			tmpSerias.Fill = OxyColor.FromArgb(50, OxyColors.LightBlue.R, OxyColors.LightBlue.G, OxyColors.LightBlue.B);
			tmpSerias.MarkerFill = OxyColors.Transparent;
			tmpSerias.Color = OxyColors.Transparent;

			foreach (var item in ls.Points)
			{
				tmpSerias.Points.Add(new DataPoint(item.X, item.Y + thicknes));
				tmpSerias.Points2.Add(new DataPoint(item.X, item.Y - thicknes));
			}

			return tmpSerias;
		}

		/// <summary>
		/// Генерується прямокутний графік з кордонами товщиною thinknes. 
		/// </summary>
		/// <param name="thicknes"></param>
		/// <returns></returns>
		private AreaSeries generateAreaForSquer(float thicknes)
		{
			var tmpSerias = new AreaSeries();
			tmpSerias.Fill = OxyColor.FromArgb(50, OxyColors.LightBlue.R, OxyColors.LightBlue.G, OxyColors.LightBlue.B);
			tmpSerias.MarkerFill = OxyColors.Transparent;
			tmpSerias.Color = OxyColors.Transparent;

			float bTime = Param.BTime;
			float aTime = Param.ATime;
			float amplitude = 100;
			float offset = 0;
			float returnTime = Param.ReturnTime;
			float transitionTime = Param.TransitionTime;

			// The upper edge rises T/2 early and falls R/2 late. Example: A=10, B=10, T=4, R=2
			// gives a rise at 8 and a fall at 21.
			tmpSerias.Points.Add(new DataPoint(0, offset + thicknes));
			tmpSerias.Points.Add(new DataPoint(aTime - transitionTime / 2, offset + thicknes));
			tmpSerias.Points.Add(new DataPoint(aTime - transitionTime / 2, amplitude + thicknes));



			tmpSerias.Points.Add(new DataPoint(bTime + aTime + returnTime / 2, amplitude + thicknes));
			tmpSerias.Points.Add(new DataPoint(bTime + aTime + returnTime / 2, offset + thicknes));

			tmpSerias.Points.Add(new DataPoint(2 * (aTime) + bTime - transitionTime / 2, offset + thicknes));
			tmpSerias.Points.Add(new DataPoint(2 * (aTime) + bTime - transitionTime / 2, amplitude + thicknes));

			tmpSerias.Points.Add(new DataPoint(2 * (bTime + aTime) + returnTime / 2, amplitude + thicknes));
			tmpSerias.Points.Add(new DataPoint(2 * (bTime + aTime) + returnTime / 2, offset + thicknes));

			tmpSerias.Points.Add(new DataPoint(2 * (bTime + aTime) + 10, offset + thicknes));

			// The lower edge rises T/2 late and falls R/2 early. With the same values it rises at
			// 12 and falls at 19, so the band leaves room for the edges to slope.
			tmpSerias.Points2.Add(new DataPoint(0, offset - thicknes));
			tmpSerias.Points2.Add(new DataPoint(aTime + transitionTime / 2, offset - thicknes));
			tmpSerias.Points2.Add(new DataPoint(aTime + transitionTime / 2, amplitude - thicknes));



			tmpSerias.Points2.Add(new DataPoint(bTime + aTime - returnTime / 2, amplitude - thicknes));
			tmpSerias.Points2.Add(new DataPoint(bTime + aTime - returnTime / 2, offset - thicknes));

			tmpSerias.Points2.Add(new DataPoint(2 * aTime + bTime + transitionTime / 2, offset - thicknes));
			tmpSerias.Points2.Add(new DataPoint(2 * aTime + bTime + transitionTime / 2, amplitude - thicknes));

			tmpSerias.Points2.Add(new DataPoint(2 * (bTime + aTime) - returnTime / 2, amplitude - thicknes));
			tmpSerias.Points2.Add(new DataPoint(2 * (bTime + aTime) - returnTime / 2, offset - thicknes));

			tmpSerias.Points2.Add(new DataPoint(2 * (bTime + aTime) + 10, offset - thicknes));

			return tmpSerias;
		}

		/// <summary> 
		/// Generates trapezoid series with border
		/// </summary>
		/// <param name="thicknes">Border thickness</param>
		/// <returns></returns>
		private AreaSeries generateAreaForTrapezoid(float thicknes)
		{
			var tmpSerias = new AreaSeries();
			tmpSerias.Fill = OxyColor.FromArgb(50, OxyColors.LightBlue.R, OxyColors.LightBlue.G, OxyColors.LightBlue.B);
			tmpSerias.MarkerFill = OxyColors.Transparent;
			tmpSerias.Color = OxyColors.Transparent;

			float bTime = Param.BTime;
			float aTime = Param.ATime;
			float amplitude = 100;
			float offset = 0;
			float returnTime = Param.ReturnTime;
			float transitionTime = Param.TransitionTime;

			// Uses the same x values as generateTrapezoid. The sloped edges already carry the
			// transition and return times, so the band only shifts up and down by thicknes.
			tmpSerias.Points.Add(new DataPoint(0, offset + thicknes));
			tmpSerias.Points.Add(new DataPoint(aTime, offset + thicknes));
			tmpSerias.Points.Add(new DataPoint(aTime + transitionTime, amplitude + thicknes));
			tmpSerias.Points.Add(new DataPoint(aTime + transitionTime + bTime, amplitude + thicknes));
			tmpSerias.Points.Add(new DataPoint(aTime + transitionTime + bTime + returnTime, offset + thicknes));

			tmpSerias.Points.Add(new DataPoint(2 * aTime + bTime + transitionTime + returnTime, offset + thicknes));
			tmpSerias.Points.Add(new DataPoint(2 * aTime + bTime + 2 * transitionTime + returnTime, amplitude + thicknes));
			tmpSerias.Points.Add(new DataPoint(2 * (bTime + aTime + transitionTime) + returnTime, amplitude + thicknes));
			tmpSerias.Points.Add(new DataPoint(2 * (bTime + aTime + returnTime + transitionTime), offset + thicknes));

			tmpSerias.Points.Add(new DataPoint(2 * (bTime + aTime + returnTime + transitionTime) + 10, offset + thicknes));



			tmpSerias.Points2.Add(new DataPoint(0, offset - thicknes));
			tmpSerias.Points2.Add(new DataPoint(aTime, offset - thicknes));
			tmpSerias.Points2.Add(new DataPoint(aTime + transitionTime, amplitude - thicknes));

			tmpSerias.Points2.Add(new DataPoint(aTime + transitionTime + bTime, amplitude - thicknes));
			tmpSerias.Points2.Add(new DataPoint(aTime + transitionTime + bTime + returnTime, offset - thicknes));

			tmpSerias.Points2.Add(new DataPoint(2 * aTime + bTime + transitionTime + returnTime, offset - thicknes));
			tmpSerias.Points2.Add(new DataPoint(2 * aTime + bTime + 2 * transitionTime + returnTime, amplitude - thicknes));
			tmpSerias.Points2.Add(new DataPoint(2 * (bTime + aTime + transitionTime) + returnTime, amplitude - thicknes));
			tmpSerias.Points2.Add(new DataPoint(2 * (bTime + aTime + returnTime + transitionTime), offset - thicknes));

			tmpSerias.Points2.Add(new DataPoint(2 * (bTime + aTime + returnTime + transitionTime) + 10, offset - thicknes));

			return tmpSerias;
		}
		#endregion

		#region Fields

		/// <summary>
		/// Holds the model that Plot returns. When it is null, Plot builds a new one on each read.
		/// </summary>
		private PlotModel _plot;

		/// <summary>
		/// Backing values for the radio flags. Each one changes only when its setter receives a
		/// different value.
		/// </summary>
		private bool _isGraphSinusoid;
		private bool _isGraphTrapezoid;
		private bool _isGraphSquare;

		#endregion

		#region IViewModel Members

		/// <summary>
		/// The IViewModel members forward to the base class implementations.
		/// </summary>
		void IViewModel.OnNavigatedBack()
		{
			base.OnNavigatedBack();
		}

		NavigationKeys IViewModel.Key => base.Key;
		#endregion
	}
}
