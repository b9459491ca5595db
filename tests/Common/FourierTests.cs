using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Evvanor.Common.Utility;
using Xunit;

namespace Evvanor.Tests.Common
{
    public class FourierTests
    {
        [Fact]
        public void ASwayOfTwoHertzPeaksAtTwoHertzWithHalfItsAmplitude()
        {
            // Two seconds of a side-to-side sway of 3 cm at 2 Hz, sampled as the platforms record.
            var path = Enumerable.Range(0, 200).Select(i => new Point(3 * Math.Sin(2 * Math.PI * 2 * i / Fourier.SampleRate), 0)).ToList();

            Fourier.Fft(path);

            Assert.Equal(101, path.Count);
            var peak = path.OrderByDescending(p => p.Y).First();
            Assert.Equal(2, peak.X, 6);
            Assert.Equal(1.5, peak.Y, 6);
        }
    }
}
