using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    //ovo je samo instanca od OxyPlot.LineSeries
    public class EventBarTimeSeries : LineSeries
    {
        public EventBarTimeSeries()
        {

        }

        public void AddEventPoint(DataPointEx dataPoint)
        {
            AddEventPoint(dataPoint, this);
        }

        /// <summary>
        /// Draws one bar per event. It ends at X and starts Y milliseconds earlier, and its height
        /// is Y. For example, X=10:00:05 and Y=2000 give corners at 10:00:03 and 10:00:05 with
        /// height 2000.
        /// </summary>
        public static void AddEventPoint(DataPointEx dataPoint, LineSeries series)
        {
            DateTime start = dataPoint.X.AddMilliseconds(-dataPoint.Y);

            DataPoint dp;

            dp = new DataPoint(DateTimeAxis.ToDouble(start), 0);
            series.Points.Add(dp);//nulta točka distribucije, početna točka

            dp = new DataPoint(DateTimeAxis.ToDouble(start), dataPoint.Y);
            series.Points.Add(dp);//i ona iznad nje (startna točka na vertikalnoj osi)

            dp = new DataPoint(DateTimeAxis.ToDouble(dataPoint.X), dataPoint.Y);
            series.Points.Add(dp);//i završna točka na X osi distribucije

            // Each bar closes back at zero, so consecutive bars sit side by side and never stack.
            dp = new DataPoint(DateTimeAxis.ToDouble(dataPoint.X), 0);
            series.Points.Add(dp);//vratimo samo se do nule A NE AKOMULIRAMO NA PRIJAŠNJU
        }


    }
}
