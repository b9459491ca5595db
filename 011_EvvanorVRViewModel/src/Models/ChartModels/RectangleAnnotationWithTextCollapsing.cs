/*
 * Draws a filled rectangle clipped to the plot area. The label is drawn at the rectangle's centre
 * only when it fits inside with room left for the stroke and TextPadding on both sides; otherwise
 * only the rectangle is drawn.
 */
using OxyPlot;
using OxyPlot.Annotations;
using System;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public class RectangleAnnotationWithTextCollapsing : RectangleAnnotation
    {
        public int TextPadding { get; set; }

        /// <summary>
        /// Render Rectangle Annotation with collapsing text. OxyPlot 2019-07-20.
        /// </summary>
        /// <param name="rc">The render context.</param>
        public override void Render(IRenderContext rc)
        {
            ScreenPoint minimum = Transform(MinimumX, MinimumY);
            ScreenPoint maximum = Transform(MaximumX, MaximumY);
            var shapeSize = new ScreenPoint(Math.Abs(minimum.X - maximum.X), Math.Abs(minimum.Y - maximum.Y));
            var shapeMidpoint = new ScreenPoint(Math.Min(minimum.X, maximum.X) + shapeSize.X / 2, Math.Min(minimum.Y, maximum.Y) + shapeSize.Y / 2);
            var rect = new OxyRect(minimum, maximum);
            rc.DrawClippedRectangle(GetClippingRect(), rect, Fill, Stroke, StrokeThickness);
            OxySize textSize = rc.MeasureText(Text, Font, FontSize, FontWeight);
            // Both screen dimensions must exceed the text size by twice the stroke thickness plus
            // padding. For example, a 40 px wide rectangle with stroke 1 and padding 1 fits text
            // narrower than 36 px.
            if (textSize.Width < shapeSize.X - 2 * (StrokeThickness + TextPadding)
                && textSize.Height < shapeSize.Y - 2 * (StrokeThickness + TextPadding))
            {
                rc.DrawClippedText(GetClippingRect(), shapeMidpoint, Text, TextColor, Font, FontSize, FontWeight, TextRotation, TextHorizontalAlignment, TextVerticalAlignment, new OxySize(shapeSize.X, shapeSize.Y));
            }
        }
    }
}
