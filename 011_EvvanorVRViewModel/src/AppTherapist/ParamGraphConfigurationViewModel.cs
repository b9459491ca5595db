/*
 * Lets the user edit a graph-configuration parameter and shows its waveform in an OxyPlot chart.
 * The waveform is a sine, a square wave or a trapezoid. The parameter lives in the inherited Model
 * and is read through Param. Three bool flags choose the shape, and a true assignment writes that
 * shape into the parameter and rebuilds the plot. Each Add/Substract command changes one timing
 * value or the border width within a fixed range, then refreshes the preset selection, notifies
 * MaxBorderSize and rebuilds the plot. Initialize must run after the injecting constructor,
 * because base.Initialize supplies the Model and Key that the plot, the flags and navigation read.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Windows;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using Evvanor.VR.Business;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Models;
using Evvanor.Common.Services;
using Evvanor.VR.ViewModel.AppTherapist;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    /// <summary>
    /// <see cref="ParamGraphConfiguration"/> view
    /// </summary>
    public class ParamGraphConfigurationViewModel : ParamViewModel, IViewModel
    {
        /// <summary>
        /// Backing field for BackCommand, created on the first read of that getter and reused
        /// afterwards.
        /// </summary>
        private RelayCommand _backCommand;
        /// <summary>
        /// The injecting constructor sets these services; the design-time constructor leaves them
        /// unset and never calls InitializeCommands, so only the injecting constructor gives
        /// working commands.
        /// </summary>
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;

        /// <summary>
        /// Empty constructor for design time
        /// </summary>
        public ParamGraphConfigurationViewModel()
        {
            // Sample sinusoidal parameter, so that a designer reading Plot gets a chart built from
            // these values.
            Model = new ParamModel
            {
                IsModificationsAllowed = true,
                Parameter = new ParamGraphConfiguration
                {
                    BorderWidth = 5,
                    TypeGraph = GraphType.SINUSOIDAL,
                    SinusoidPeriod = 5f,
                    RestTime = 10f,
                    ReturnTime = 10f,
                    UpTime = 10f,
                    TransitionTime = 10f
                }
            };
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="navigationService"></param>
        public ParamGraphConfigurationViewModel(INavigationService navigationService ,
            IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            // Commands are created here, before RegisterMe, so every command property is populated
            // once construction ends.
            InitializeCommands();
            RegisterMe(this);
        }

        /// <summary>
        /// Null means no stored chart; the Plot getter then builds one from the current parameter.
        /// </summary>
        private OxyPlot.PlotModel _plot;
        /// <summary>
        /// Plot Model
        /// </summary>
        public PlotModel Plot
        {
            // The generated model is returned but not stored, so each read while _plot is null
            // builds a new PlotModel.
            get { return _plot??generatePlotModel(); }
            // Assigning null, as BackCommand does, makes later reads fall back to generating from
            // Param.
            set { _plot = value;RaisePropertyChanged("Plot"); }
        }

        /// <summary>
        /// Select Preset Command
        /// </summary>
        public RelayCommand SelectPresetCommand { get; set; }

        /// <summary>
        /// Shape flag bound to the view; only a true assignment changes Param.TypeGraph, and a
        /// false one just updates the flag and notifies.
        /// </summary>
        private bool _isGraphSinusoid;
        /// <summary>
        /// Is Graph Sinusoid
        /// </summary>
        public bool IsGraphSinusoid
        {
            get { return _isGraphSinusoid; }
            set
            {
                // The equality guard skips a redundant plot rebuild and notification when the flag
                // already has this value.
                if (value == _isGraphSinusoid)
                    return;
                _isGraphSinusoid = value;
                if (value)
                {
                    // The type must be set before generatePlotModel, because that method switches
                    // on Param.TypeGraph.
                    Param.TypeGraph = GraphType.SINUSOIDAL;
                    Plot = generatePlotModel();
                    UpdatePresetSelection();
                }
                 RaisePropertyChanged("IsGraphSinusoid");
            }
        }

        private bool _isGraphSquare;
        /// <summary>
        /// Is Graph Square
        /// </summary>
        public bool IsGraphSquare
        {
            get { return _isGraphSquare; }
            set
            {
                if (value == _isGraphSquare)
                    return;
                _isGraphSquare = value;
                if (value)
                {
                    Param.TypeGraph = GraphType.SQUARE;
                    Plot = generatePlotModel();
                    UpdatePresetSelection();
                }
                // MaxBorderSize depends on whether the type is SQUARE, so this setter notifies it
                // on both true and false assignments.
                RaisePropertyChanged("MaxBorderSize");
                RaisePropertyChanged("IsGraphSquare");
            }
        }

        private bool _isGraphTrapezoid;
        /// <summary>
        /// Is Graph Trapezoid
        /// </summary>
        public bool IsGraphTrapezoid
        {
            get { return _isGraphTrapezoid; }
            set
            {
                if (value == _isGraphTrapezoid)
                    return;
                _isGraphTrapezoid = value;
                if (value)
                {
                    Param.TypeGraph = GraphType.TRAPEZOIDAL;
                    Plot = generatePlotModel();
                    UpdatePresetSelection();
                }
                RaisePropertyChanged("IsGraphTrapezoid");
            }
        }

        /// <summary>
        /// Plot Rotation
        /// </summary>
        public int PlotRotation
        {
            // A horizontal task gives 90 and anything else 0; generatePlotModel sets every axis
            // Angle to the negative of this value.
            get { return (Param!=null && Param.IsTaskHorizontal) ? 90 : 0; }
        }

        /// <summary>
        /// Is Rotated
        /// </summary>
        public bool IsRotated
        {
            get { return PlotRotation != 0; }
        }

        /// <summary>
        /// Back command
        /// </summary>
        public override RelayCommand BackCommand
        {
            get
            {
                // Created once, on the first read. The lambda clears the plot and the model's
                // parameter, then awaits navigation back using this view's Key.
                return _backCommand ?? (_backCommand = new RelayCommand(
                async () =>
                {
                    Plot = null;
                    Model.Parameter = null;
                    await navigationService.GoBack(Key);
                }));
            }
        }

        /// <summary>
        /// Refresh model command
        /// </summary>
        public RelayCommand RefreshModelCommand { get; set; }

        /// <summary>
        /// Add period command
        /// </summary>
        public RelayCommand AddPeriodCommand { get; set; }

        /// <summary>
        /// Sulbstract periode command
        /// </summary>
        public RelayCommand SubstractPeriodCommand { get; set; }

        /// <summary>
        /// Add up time command
        /// </summary>
        public RelayCommand AddUpTimeCommand { get; set; }

        /// <summary>
        /// Sulbstract up time command
        /// </summary>
        public RelayCommand SubstractUpTimeCommand { get; set; }

        /// <summary>
        /// Add rest time command
        /// </summary>
        public RelayCommand AddRestTimeCommand { get; set; }

        /// <summary>
        /// Sulbstract rest time command
        /// </summary>
        public RelayCommand SubstractRestTimeCommand { get; set; }

        /// <summary>
        /// Add transition time command
        /// </summary>
        public RelayCommand AddTransitionTimeCommnad { get; set; }

        /// <summary>
        /// Substract transition time command
        /// </summary>
        public RelayCommand SubstractTransitionTimeCommand { get; set; }

        /// <summary>
        /// Add return time command
        /// </summary>
        public RelayCommand AddReturnTimeCommand { get; set; }

        /// <summary>
        /// Sulbstract return time command
        /// </summary>
        public RelayCommand SubstractReturnTimeCommand { get; set; }

        /// <summary>
        /// Add border width command
        /// </summary>
        public RelayCommand AddBorderWidthCommand { get; set; }

        /// <summary>
        /// Sulbstract border width command
        /// </summary>
        public RelayCommand SubstractBorderWidthCommand { get; set; }

        /// <summary>
        /// Returns Model.Parameter cast with 'as', which is null if the parameter is of another
        /// type. When Model or its Parameter is null, a new default instance comes back, and writes
        /// to it are not kept anywhere.
        /// </summary>
        private ParamGraphConfiguration Param
        {
            get
            {
                if (Model != null && Model.Parameter != null)
                    return Model.Parameter as ParamGraphConfiguration;
                return new ParamGraphConfiguration();
            }
        }

        /// <summary>
        /// Called when we navigate out of this view
        /// </summary>
        public void OnNavigatingOut()
        {
            // Rebuilds the chart straight into the backing field, so no Plot change notification
            // is raised.
            _plot = generatePlotModel();
        }

        /// <summary>
        /// Initialize the view model
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="visualStateName"></param>
        public void Initialize(object parameter,
            string visualStateName = null)
        {
            // The base call runs first so that Model is set before the plot and the flags read
            // Param.
            base.Initialize(parameter, visualStateName);
            Plot = generatePlotModel();
            // Each flag is compared with the stored type; the matching flag, if it was false, also
            // rebuilds the plot and calls UpdatePresetSelection in its setter.
            IsGraphSinusoid = (Param.TypeGraph == GraphType.SINUSOIDAL);
            IsGraphSquare = (Param.TypeGraph == GraphType.SQUARE);
            IsGraphTrapezoid = (Param.TypeGraph == GraphType.TRAPEZOIDAL);
            // PlotRotation and IsRotated are computed getters with no setter, so they are notified
            // here after the parameter changes.
            RaisePropertyChanged("PlotRotation");
            RaisePropertyChanged("IsRotated");
        }

        /// <summary>
        /// Max border size
        /// </summary>
        public float MaxBorderSize
        {
            get
            {
                // For any shape other than SQUARE, or a null Param, the bound maximum is a fixed
                // 10.
                if (Param == null || Param.TypeGraph != GraphType.SQUARE)
                    return 10;
                // For SQUARE, the limit is the smaller of UpTime and RestTime. Reading the getter
                // also clamps TransitionTime and ReturnTime to that limit. Example: UpTime 4 and
                // RestTime 7 give 4; TransitionTime 6 becomes 4, ReturnTime 3 stays, and the
                // getter returns 4.
                float min = Math.Min(Param.UpTime, Param.RestTime);
                Param.TransitionTime = (Param.TransitionTime > min) ? min : Param.TransitionTime;
                Param.ReturnTime = (Param.ReturnTime > min) ? min : Param.ReturnTime;
                return min;
            }
        }

        /// <summary>
        /// Initialize commands
        /// </summary>
        private void InitializeCommands()
        {
            // Re-syncs preset selection, MaxBorderSize and the chart after values change through
            // bindings rather than the step commands.
            RefreshModelCommand = new RelayCommand(() =>
            {
                UpdatePresetSelection();
                RaisePropertyChanged("MaxBorderSize");
                Plot = generatePlotModel();
            });

            // Re-derives the three shape flags from the stored type, for example after a preset
            // has replaced Param.TypeGraph.
            SelectPresetCommand = new RelayCommand(() =>
            {
                IsGraphSinusoid = (Param.TypeGraph == GraphType.SINUSOIDAL);
                IsGraphSquare = (Param.TypeGraph == GraphType.SQUARE);
                IsGraphTrapezoid = (Param.TypeGraph == GraphType.TRAPEZOIDAL);
            });

            // The step commands cast Model.Parameter directly rather than using Param, so they
            // need a non-null ParamGraphConfiguration in the model. Each one then refreshes the
            // preset selection, notifies MaxBorderSize and rebuilds the plot, in that order.
            AddPeriodCommand = new RelayCommand(() =>
            {
                var p = Model.Parameter as ParamGraphConfiguration;
                // Step +1 capped at 10; for example 9.5 gives 10.5, which exceeds 10, so it
                // becomes 10.
                p.SinusoidPeriod = (p.SinusoidPeriod + 1 <= 10) ? p.SinusoidPeriod + 1 : 10;
                UpdatePresetSelection();
                RaisePropertyChanged("MaxBorderSize");
                Plot = generatePlotModel();
            });

            SubstractPeriodCommand = new RelayCommand(() =>
            {
                var p = Model.Parameter as ParamGraphConfiguration;
                // Step -1 floored at 1; for example 1.5 gives 0.5, which is below 1, so it becomes
                // 1.
                p.SinusoidPeriod = (p.SinusoidPeriod - 1 >= 1) ? p.SinusoidPeriod - 1 : 1;
                UpdatePresetSelection();
                RaisePropertyChanged("MaxBorderSize");
                Plot = generatePlotModel();
            });

            AddUpTimeCommand = new RelayCommand(() =>
            {
                var p = Model.Parameter as ParamGraphConfiguration;
                // UpTime uses the same [1, 10] clamp with a step of 1; it feeds MaxBorderSize, so
                // the notification below can re-clamp the transition and return times.
                p.UpTime = (p.UpTime + 1 <= 10) ? p.UpTime + 1 : 10;
                UpdatePresetSelection();
                RaisePropertyChanged("MaxBorderSize");
                Plot = generatePlotModel();
            });

            SubstractUpTimeCommand = new RelayCommand(() =>
            {
                var p = Model.Parameter as ParamGraphConfiguration;
                p.UpTime = (p.UpTime - 1 >= 1) ? p.UpTime - 1 : 1;
                UpdatePresetSelection();
                RaisePropertyChanged("MaxBorderSize");
                Plot = generatePlotModel();
            });

            AddRestTimeCommand = new RelayCommand(() =>
            {
                var p = Model.Parameter as ParamGraphConfiguration;
                // RestTime is also clamped to [1, 10] and is the other input of MaxBorderSize's
                // minimum.
                p.RestTime = (p.RestTime + 1 <= 10) ? p.RestTime + 1 : 10;
                UpdatePresetSelection();
                RaisePropertyChanged("MaxBorderSize");
                Plot = generatePlotModel();
            });

            SubstractRestTimeCommand = new RelayCommand(() =>
            {
                var p = Model.Parameter as ParamGraphConfiguration;
                p.RestTime = (p.RestTime - 1 >= 1) ? p.RestTime - 1 : 1;
                UpdatePresetSelection();
                RaisePropertyChanged("MaxBorderSize");
                Plot = generatePlotModel();
            });

            AddTransitionTimeCommnad = new RelayCommand(() =>
            {
                var p = Model.Parameter as ParamGraphConfiguration;
                // TransitionTime is clamped to [1, 10] here; for a square graph, reading
                // MaxBorderSize can lower it further to min(UpTime, RestTime).
                p.TransitionTime = (p.TransitionTime + 1 <= 10) ? p.TransitionTime + 1 : 10;
                UpdatePresetSelection();
                RaisePropertyChanged("MaxBorderSize");
                Plot = generatePlotModel();
            });

            SubstractTransitionTimeCommand = new RelayCommand(() =>
            {
                var p = Model.Parameter as ParamGraphConfiguration;
                p.TransitionTime = (p.TransitionTime - 1 >= 1) ? p.TransitionTime - 1 : 1;
                UpdatePresetSelection();
                RaisePropertyChanged("MaxBorderSize");
                Plot = generatePlotModel();
            });

            AddReturnTimeCommand = new RelayCommand(() =>
            {
                var p = Model.Parameter as ParamGraphConfiguration;
                // ReturnTime uses the same [1, 10] clamp and the same possible square-graph cap
                // through MaxBorderSize.
                p.ReturnTime = (p.ReturnTime + 1 <= 10) ? p.ReturnTime + 1 : 10;
                UpdatePresetSelection();
                RaisePropertyChanged("MaxBorderSize");
                Plot = generatePlotModel();
            });

            SubstractReturnTimeCommand = new RelayCommand(() =>
            {
                var p = Model.Parameter as ParamGraphConfiguration;
                p.ReturnTime = (p.ReturnTime - 1 >= 1) ? p.ReturnTime - 1 : 1;
                UpdatePresetSelection();
                RaisePropertyChanged("MaxBorderSize");
                Plot = generatePlotModel();
            });

            AddBorderWidthCommand = new RelayCommand(() =>
            {
                var p = Model.Parameter as ParamGraphConfiguration;
                // Border width moves in steps of 10 within [10, 100]; for example 95 gives 105,
                // which is capped to 100.
                p.BorderWidth = (p.BorderWidth + 10 <= 100) ? p.BorderWidth + 10 : 100;
                UpdatePresetSelection();
                RaisePropertyChanged("MaxBorderSize");
                Plot = generatePlotModel();
            });

            SubstractBorderWidthCommand = new RelayCommand(() =>
            {
                var p = Model.Parameter as ParamGraphConfiguration;
                // The lower bound is 10; for example 15 gives 5, which becomes 10.
                p.BorderWidth = (p.BorderWidth - 10 >= 10) ? p.BorderWidth - 10 : 10;
                UpdatePresetSelection();
                RaisePropertyChanged("MaxBorderSize");
                Plot = generatePlotModel();
            });
        }

        /// <summary>
        /// Generate plotModel
        /// </summary>
        /// <returns></returns>
        private PlotModel generatePlotModel()
        {
            // White background; if TypeGraph matches none of the three cases, the model is
            // returned with no series or axes.
            PlotModel model = new PlotModel
            {
                PlotAreaBackground = OxyColors.White,
            };

            switch (Param.TypeGraph)
            {
                case GraphType.SINUSOIDAL:
                    // Hidden x axis from 0 to two sine periods, with no padding, no grid and zoom
                    // disabled; the series keys "x" and "y" bind to these axes.
                    LinearAxis x = new LinearAxis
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

                    // The y range of -10 to 110 leaves a margin around the 0 to 100 curve.
                    LinearAxis yAxis = new LinearAxis
                    {
                        Position = AxisPosition.Left,
                        Minimum = -10,
                        Maximum = 110,
                        Key = "y",
                        Angle = -PlotRotation,
                        Unit = "%",
                        IsAxisVisible = false
                    };
                    // The sine must be added first, because the next line casts Series[0] to build
                    // the band around it.
                    model.Series.Add(generateSin());
                    model.Series.Add(generateAreaForSin((LineSeries)model.Series[0], Param.BorderWidth));
                    model.Axes.Add(x);
                    model.Axes.Add(yAxis);
                    break;
                case GraphType.TRAPEZOIDAL:
                    // One cycle is the sum of UpTime, RestTime, TransitionTime and ReturnTime. The
                    // axis shows two cycles plus a tenth of one. Example: all four at 10 give a
                    // cycle of 40, so 80 + 4 = 84, while the series runs to 2 × 40 + 10 = 90.
                    LinearAxis xT = new LinearAxis
                    {
                        Position = AxisPosition.Bottom,
                        MajorGridlineStyle = LineStyle.None,
                        MinorGridlineStyle = LineStyle.None,
                        IsZoomEnabled = false,
                        Minimum = 0,
                        Maximum = (Param.UpTime + Param.RestTime + Param.TransitionTime + Param.ReturnTime) * 2 + (Param.UpTime + Param.RestTime + Param.TransitionTime + Param.ReturnTime) / 10,
                        MaximumPadding = 0,
                        MinimumPadding = 0,
                        Key = "x",
                        Angle = -PlotRotation
                    };

                    LinearAxis yAxisT = new LinearAxis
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
                    // The line is added before its band, so the line is Series[0] here as in the
                    // sine case.
                    model.Series.Add(generateTrapezoid());
                    model.Series.Add(generateAreaForTrapezoid(Param.BorderWidth));
                    model.Axes.Add(xT);
                    model.Axes.Add(yAxisT);
                    break;

                case GraphType.SQUARE:
                    // A square cycle is UpTime plus RestTime; for example UpTime 4 and RestTime 6
                    // give 20 + 1 = 21.
                    LinearAxis xSq = new LinearAxis
                    {
                        Position = AxisPosition.Bottom,
                        MajorGridlineStyle = LineStyle.None,
                        MinorGridlineStyle = LineStyle.None,
                        IsZoomEnabled = false,
                        Minimum = 0,
                        Maximum = (Param.UpTime + Param.RestTime)*2 + (Param.UpTime + Param.RestTime) / 10,
                        MaximumPadding = 0,
                        MinimumPadding = 0,
                        Key = "x",
                        Angle = -PlotRotation
                    };

                    LinearAxis yAxisSq = new LinearAxis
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
                    model.Series.Add(generateSquer());
                    model.Series.Add(generateAreaForSquer(Param.BorderWidth));
                    model.Axes.Add(xSq);
                    model.Axes.Add(yAxisSq);
                    break;
            }

            return model;
        }

        /// <summary>
        /// Generate sin
        /// </summary>
        /// <returns></returns>
        private LineSeries generateSin()
        {
            LineSeries ln = new LineSeries
            {
                XAxisKey = "x",
                YAxisKey = "y"
            };

            // With f = 1 / period, sin(t·f·π) repeats every 2·period. An amplitude of 50 around 50
            // keeps y within 0 to 100.
            float f = 1 / Param.SinusoidPeriod;
            float A = 100; // maximum
            float H = 50;  // maximum/2
            // Samples every 0.1 up to 2·period + 2; a period of 5 gives roughly 120 points, and
            // the axis maximum of 10 hides the last part.
            for (double t = 0; t < Param.SinusoidPeriod * 2 + 2; t += 0.1)
            {
                ln.Points.Add(new DataPoint(t, ((A / 2) * Math.Sin(t * f * Math.PI)) + H));
            }

            return ln;
        }

        /// <summary>
        /// Generate square
        /// </summary>
        /// <returns></returns>
        private LineSeries generateSquer()
        {
            LineSeries ln = new LineSeries
            {
                XAxisKey = "x",
                YAxisKey = "y"
            };
            // Each cycle stays low for RestTime, then jumps to 100 for UpTime; two cycles are
            // drawn, then a flat tail of 10. For example P=6 and T=4 give x = 0, 6, 6, 10, 10, 16,
            // 16, 20, 20, 30.
            float T = Param.UpTime;
            float P = Param.RestTime;
            float yM = 100;
            float yL = 0;
            ln.Points.Add(new DataPoint(0, yL));
            ln.Points.Add(new DataPoint(P, yL));
            ln.Points.Add(new DataPoint(P, yM));
            ln.Points.Add(new DataPoint(P + T, yM));
            ln.Points.Add(new DataPoint(P + T, yL));
            ln.Points.Add(new DataPoint(2 * P + T, yL));
            ln.Points.Add(new DataPoint(2 * P + T, yM));
            ln.Points.Add(new DataPoint(2 * (P + T), yM));
            ln.Points.Add(new DataPoint(2 * (P + T), yL));
            ln.Points.Add(new DataPoint(2 * (P + T) + 10, yL));
            return ln;
        }

        /// <summary>
        /// Generate trapezoid
        /// </summary>
        /// <returns></returns>
        private LineSeries generateTrapezoid()
        {
            LineSeries ln = new LineSeries
            {
                XAxisKey = "x",
                YAxisKey = "y"
            };
            // Each cycle rests low for P, ramps up over Ti, holds for T, then ramps down over Tr;
            // two cycles are drawn, then a flat tail of 10. For example P=2, Ti=1, T=3 and Tr=1
            // give x = 0, 2, 3, 6, 7, 9, 10, 13, 14, 24.
            float T = Param.UpTime;
            float P = Param.RestTime;
            float Ti = Param.TransitionTime;
            float Tr = Param.ReturnTime;
            float yM = 100;
            float yL = 0;
            ln.Points.Add(new DataPoint(0, yL));
            ln.Points.Add(new DataPoint(P, yL));
            ln.Points.Add(new DataPoint(P + Ti, yM));
            ln.Points.Add(new DataPoint(P + Ti + T, yM));
            ln.Points.Add(new DataPoint(P + Ti + T + Tr, yL));
            ln.Points.Add(new DataPoint(2 * P + T + Ti + Tr, yL));
            ln.Points.Add(new DataPoint(2 * P + T + 2 * Ti + Tr, yM));
            ln.Points.Add(new DataPoint(2 * (P + T + Ti) + Tr, yM));
            ln.Points.Add(new DataPoint(2 * (P + T + Tr + Ti), yL));
            ln.Points.Add(new DataPoint(2 * (P + T + Tr + Ti) + 10, yL));
            return ln;
        }

        /// <summary>
        /// Generate sin border area
        /// </summary>
        /// <returns></returns>
        private AreaSeries generateAreaForSin(LineSeries ls, float thicknes)
        {
            // Translucent light-blue fill with a transparent outline. AreaSeries fills between
            // Points (the upper edge) and Points2 (the lower edge).
            AreaSeries area = new AreaSeries
            {
                Fill = OxyColor.FromArgb(50, OxyColors.LightBlue.R, OxyColors.LightBlue.G, OxyColors.LightBlue.B),
                MarkerFill = OxyColors.Transparent,
                Color = OxyColors.Transparent
            };

            // The band is the sine shifted up and down by the thickness, so it has a fixed
            // vertical height rather than a width measured across the curve.
            foreach (DataPoint point in ls.Points)
            {
                area.Points.Add(new DataPoint(point.X, point.Y + thicknes));
                area.Points2.Add(new DataPoint(point.X, point.Y - thicknes));
            }

            return area;
        }

        /// <summary>
        /// Generate square border area
        /// </summary>
        /// <returns></returns>
        private AreaSeries generateAreaForSquer(float thicknes)
        {
            AreaSeries area = new AreaSeries
            {
                Fill = OxyColor.FromArgb(50, OxyColors.LightBlue.R, OxyColors.LightBlue.G, OxyColors.LightBlue.B),
                MarkerFill = OxyColors.Transparent,
                Color = OxyColors.Transparent
            };

            // The upper edge rises TI/2 before each step up and falls TR/2 after each step down;
            // the lower edge does the reverse, so the band also widens around the vertical edges.
            // For example P=6, T=4, TI=2 and TR=2 put the upper edge's verticals at 5 and 11 and
            // the lower edge's at 7 and 9.
            float T = Param.UpTime;
            float P = Param.RestTime;
            float yM = 100;
            float yL = 0;
            float TR = Param.ReturnTime;
            float TI = Param.TransitionTime;

            area.Points.Add(new DataPoint(0, yL + thicknes));
            area.Points.Add(new DataPoint(P - TI / 2, yL + thicknes));
            area.Points.Add(new DataPoint(P - TI / 2, yM + thicknes));
            area.Points.Add(new DataPoint(P + T + TR / 2, yM + thicknes));
            area.Points.Add(new DataPoint(P + T + TR / 2, yL + thicknes));
            area.Points.Add(new DataPoint(2 * P + T - TI / 2, yL + thicknes));
            area.Points.Add(new DataPoint(2 * P + T - TI / 2, yM + thicknes));
            area.Points.Add(new DataPoint(2 * (P + T) + TR / 2, yM + thicknes));
            area.Points.Add(new DataPoint(2 * (P + T) + TR / 2, yL + thicknes));
            area.Points.Add(new DataPoint(2 * (P + T) + 10, yL + thicknes));

            // When TI and TR are at most min(UpTime, RestTime), as the MaxBorderSize getter
            // enforces, every lower-edge segment keeps a non-negative length.
            area.Points2.Add(new DataPoint(0, yL - thicknes));
            area.Points2.Add(new DataPoint(P + TI / 2, yL - thicknes));
            area.Points2.Add(new DataPoint(P + TI / 2, yM - thicknes));
            area.Points2.Add(new DataPoint(P + T - TR / 2, yM - thicknes));
            area.Points2.Add(new DataPoint(P + T - TR / 2, yL - thicknes));
            area.Points2.Add(new DataPoint(2 * P + T + TI / 2, yL - thicknes));
            area.Points2.Add(new DataPoint(2 * P + T + TI / 2, yM - thicknes));
            area.Points2.Add(new DataPoint(2 * (P + T) - TR / 2, yM - thicknes));
            area.Points2.Add(new DataPoint(2 * (P + T) - TR / 2, yL - thicknes));
            area.Points2.Add(new DataPoint(2 * (P + T) + 10, yL - thicknes));

            return area;
        }

        /// <summary>
        /// Generate trapezoid border area
        /// </summary>
        /// <returns></returns>
        private AreaSeries generateAreaForTrapezoid(float thicknes)
        {
            AreaSeries area = new AreaSeries
            {
                Fill = OxyColor.FromArgb(50, OxyColors.LightBlue.R, OxyColors.LightBlue.G, OxyColors.LightBlue.B),
                MarkerFill = OxyColors.Transparent,
                Color = OxyColors.Transparent
            };
            // The trapezoid band uses the same ten vertices as generateTrapezoid, shifted up and
            // down by the thickness.
            float T = Param.UpTime;
            float P = Param.RestTime;
            float yM = 100;
            float yL = 0;
            float Ti = Param.TransitionTime;
            float Tr = Param.ReturnTime;
            area.Points.Add(new DataPoint(0, yL + thicknes));
            area.Points.Add(new DataPoint(P, yL + thicknes));
            area.Points.Add(new DataPoint(P + Ti, yM + thicknes));
            area.Points.Add(new DataPoint(P + Ti + T, yM + thicknes));
            area.Points.Add(new DataPoint(P + Ti + T + Tr, yL + thicknes));
            area.Points.Add(new DataPoint(2 * P + T + Ti + Tr, yL + thicknes));
            area.Points.Add(new DataPoint(2 * P + T + 2 * Ti + Tr, yM + thicknes));
            area.Points.Add(new DataPoint(2 * (P + T + Ti) + Tr, yM + thicknes));
            area.Points.Add(new DataPoint(2 * (P + T + Tr + Ti), yL + thicknes));
            area.Points.Add(new DataPoint(2 * (P + T + Tr + Ti) + 10, yL + thicknes));

            area.Points2.Add(new DataPoint(0, yL - thicknes));
            area.Points2.Add(new DataPoint(P, yL - thicknes));
            area.Points2.Add(new DataPoint(P + Ti, yM - thicknes));
            area.Points2.Add(new DataPoint(P + Ti + T, yM - thicknes));
            area.Points2.Add(new DataPoint(P + Ti + T + Tr, yL - thicknes));
            area.Points2.Add(new DataPoint(2 * P + T + Ti + Tr, yL - thicknes));
            area.Points2.Add(new DataPoint(2 * P + T + 2 * Ti + Tr, yM - thicknes));
            area.Points2.Add(new DataPoint(2 * (P + T + Ti) + Tr, yM - thicknes));
            area.Points2.Add(new DataPoint(2 * (P + T + Tr + Ti), yL - thicknes));
            area.Points2.Add(new DataPoint(2 * (P + T + Tr + Ti) + 10, yL - thicknes));

            return area;
        }

        #region Explicit methods
        /// <summary>
        /// Explicit interface member that only forwards to the base implementation.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        /// <summary>
        /// Explicit interface member that exposes the base Key, the same key BackCommand passes to
        /// GoBack.
        /// </summary>
        NavigationKeys IViewModel.Key
        {
            get
            {
                return base.Key;
            }
        }
        #endregion
    }
}
