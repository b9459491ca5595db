/*
 * Builds a rectangle annotation that marks one event on a time chart. Its X extent runs from
 * endTime minus the duration up to endTime, and its Y extent runs from zero to the duration in
 * milliseconds. The rectangle has a transparent fill and shows a check or cross glyph coloured
 * from MultiChartModel's correct or incorrect colour. The constructor computes all bounds and
 * styling once from its arguments, so setting EndTime, DurationInMiliseconds or Type afterwards
 * does not move or restyle the rectangle.
 */
using GalaSoft.MvvmLight.Messaging;
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public class EventBarAnnotation : RectangleAnnotationWithTextCollapsing
    {
        public enum EventType
        {
            Incorrect,
            Correct
        }

        public EventBarAnnotation(DateTime endTime, double durationInMiliseconds, EventType eventType)
        {
            EndTime = endTime;
            DurationInMiliseconds = durationInMiliseconds;
            Type = eventType;
            MinimumX = DateTimeAxis.ToDouble(endTime.AddMilliseconds(-durationInMiliseconds));
            MaximumX = DateTimeAxis.ToDouble(endTime);
            MinimumY = 0;
            // The bar height equals the duration in milliseconds, so longer events draw taller
            // rectangles on the same Y axis.
            MaximumY = durationInMiliseconds;
            Text = GetText(eventType);
            Fill = OxyColors.Transparent;
            // FromAColor(255, ...) replaces the alpha of 180 set in GetTextColor, so the glyph is
            // drawn fully opaque.
            TextColor = OxyColor.FromAColor(255, GetTextColor(eventType));
            Font = "Arial";
            FontSize = 10;
            TextPadding = 1;
        }
        public DateTime EndTime { get; set; }
        public double DurationInMiliseconds { get; set; }
        public EventType Type { get; set; }

        /// <summary>
        /// Accepts only the two declared enum members; any other value, such as a cast integer,
        /// throws InvalidOperationException.
        /// </summary>
        private OxyColor GetTextColor(EventType eventType)
        {
            switch (eventType)
            {
                case EventType.Incorrect:
                    return OxyColor.FromAColor(180, MultiChartModel.IncorrectColor);
                case EventType.Correct:
                    return OxyColor.FromAColor(180, MultiChartModel.CorrectColor);
                default:
                    throw new InvalidOperationException();
            }
        }
        /// <summary>
        /// Maps each event type to its glyph; values outside the enum throw, the same way as in
        /// GetTextColor.
        /// </summary>
        private string GetText(EventType eventType)
        {
            switch (eventType)
            {
                case EventType.Incorrect:
                    return "❌";
                case EventType.Correct:
                    return "✔";
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
