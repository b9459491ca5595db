/*
 * Abstract base for small charts that colour values by one of two opposite directions, such as
 * left and right. It supplies the two colours and faint background variants of them. It also
 * builds a legend from two line series that have no points, with labels chosen by mapping the
 * statistic's category and type to a direction. SmallLineAreaDeviationChartModel, for one, calls
 * addDefaultLegend while adding its data and pairs ColorOne and ColorTwo with the first and second
 * legend entries.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Evvanor.VR.Shared;


namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public abstract class SmallTwoColorChartModel : SmallChartModel
    {

        protected SmallTwoColorChartModel(Statistic statistic, bool isPlotManipulationEnabled = false, bool isPlotMouseWheelEnabled = false) : base(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled) { }

        protected enum Direction
        {
            LeftRight,
            DownUp,
            BackFront
        }

        /// <summary>
        /// Both colours are parsed again from ColorProvider on every read, using index 0 here and
        /// index 1 for ColorTwo with the same other arguments.
        /// </summary>
        protected OxyColor ColorOne
        {
            get { return OxyColor.Parse(ColorProvider.GetColorString(0, 0, 150)); }
        }

        protected OxyColor ColorTwo
        {
            get { return OxyColor.Parse(ColorProvider.GetColorString(1, 0, 150)); }
        }
        /// <summary>
        /// Alpha 15 versions of the two colours.
        /// </summary>
        protected OxyColor ColorOneBackground
        {
            get { return OxyColor.FromAColor(15, ColorOne); }
        }

        protected OxyColor ColorTwoBackground
        {
            get { return OxyColor.FromAColor(15, ColorTwo); }
        }

        /// <summary>
        /// Adds two series with no points whose only effect is one legend entry each: ColorOne
        /// titled with the first direction word and ColorTwo with the second.
        /// </summary>
        protected void addDefaultLegend(PlotModel plotModel)
        {
            setupLegend(plotModel);
            plotModel.Series.Add(getFakeSeriesOneForLegend());
            plotModel.Series.Add(getFakeSeriesTwoForLegend());
        }

        protected static void setupLegend(PlotModel plotmodel)
        {
            plotmodel.LegendPlacement = LegendPlacement.Outside;
            // The chained assignment sets both padding and margin to zero.
            plotmodel.LegendPadding = plotmodel.LegendMargin = 0.0;
            plotmodel.LegendOrientation = LegendOrientation.Horizontal;
            plotmodel.LegendSymbolLength = 8.0; plotmodel.LegendPosition = LegendPosition.TopRight;
            plotmodel.LegendTextColor = OxyColors.Gray;
            plotmodel.LegendFontSize = 8.0;
            plotmodel.LegendBackground = OxyColors.White;
            plotmodel.IsLegendVisible = true;
        }

        private LineSeries getFakeSeriesOneForLegend()
        {
            LineSeries answer = new LineSeries
            {
                Color = ColorOne,
                Title = getLegendDescriptionOne()
            };

            return answer;
        }



        private LineSeries getFakeSeriesTwoForLegend()
        {
            LineSeries answer = new LineSeries
            {
                Color = ColorTwo,
                Title = getLegendDescriptionTwo()
            };
            return answer;
        }

        /// <summary>
        /// Texts are looked up through dialogService by key; the default branch repeats the
        /// LeftRight key, so any other enum value is labelled as left.
        /// </summary>
        protected string getLegendDescriptionOne()
        {
            switch (getDirection())
            {
                case Direction.LeftRight:
                    return dialogService.GetText("left");                    
                case Direction.DownUp:
                    return dialogService.GetText("down");                    
                case Direction.BackFront:
                    return dialogService.GetText("back");                    
                default:
                    return dialogService.GetText("left");
            }
        }

        /// <summary>
        /// Mirrors getLegendDescriptionOne for the opposite side, with "right" as the fallback.
        /// </summary>
        protected string getLegendDescriptionTwo()
        {
            switch (getDirection())
            {
                case Direction.LeftRight:
                    return dialogService.GetText("right");
                case Direction.DownUp:
                    return dialogService.GetText("up");
                case Direction.BackFront:
                    return dialogService.GetText("front");
                default:
                    return dialogService.GetText("right");
            }
        }

        /// <summary>
        /// Maps category and type to a direction, falling back to LeftRight at every level. For
        /// example, TrunkMovementEvent with type 14 gives DownUp, so the legend reads the "down"
        /// and "up" texts, while type 15 in the same category gives LeftRight. Any category not
        /// listed is LeftRight.
        /// </summary>
        protected Direction getDirection()
        {
            StatisticCategories category = Statistic.StatisticCategory;
            switch (category)
            {
                case StatisticCategories.TrunkMovementEvent:
                    int tmType = Statistic.StatisticType;
                    switch (tmType)
                    {
                        case 13:
                        case 14:
                            return Direction.DownUp;
                        case 16:
                            return Direction.BackFront;
                        default:
                            return Direction.LeftRight;

                    }
                case StatisticCategories.PostureControlEvent:
                    int pcType = Statistic.StatisticType;
                    switch (pcType)
                    {
                        case 3:
                        case 4:
                            return Direction.BackFront;
                        default:
                            return Direction.LeftRight;

                    }
                case StatisticCategories.LiftMovementEvent:
                    int lType = Statistic.StatisticType;
                    switch (lType)
                    {
                        case 12:
                            return Direction.BackFront;
                        default:
                            return Direction.LeftRight;

                    }

                default:
                    return Direction.LeftRight;
                

            }
        }

    }

}
