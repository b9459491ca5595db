using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Windows;

namespace Evvanor.Common.Utility
{
    /// <summary>
    /// The frequency spectrum of a sway path (the posturography print-outs).
    /// </summary>
    public static class Fourier
    {
        /// <summary>
        /// Replaces the path's points (taken at SampleRate a second) with its amplitude spectrum: a point for each
        /// frequency up to half the sample rate, X in Hz and Y the amplitude of the sway (x + iy) at that frequency.
        /// </summary>
        public static void Fft(List<Point> points)
        {
            var samples = points.Select(p => new Complex(p.X, p.Y)).ToArray();
            MathNet.Numerics.IntegralTransforms.Fourier.Forward(samples, MathNet.Numerics.IntegralTransforms.FourierOptions.Matlab);

            points.Clear();
            for (int k = 0; k <= samples.Length / 2; k++)
            {
                points.Add(new Point(k * SampleRate / samples.Length, samples[k].Magnitude / samples.Length));
            }
        }

        /// <summary>
        /// Values a second the platforms record.
        /// </summary>
        public const double SampleRate = 100;
    }
}
