using System;
using System.Diagnostics;
using System.Threading;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// The screens' commands are async void, as the views fire them: a test waits until their effect shows.
    /// </summary>
    public static class ScreenTestHelpers
    {
        public static void WaitUntil(Func<bool> condition, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                {
                    throw new TimeoutException("The screen's command did not finish.");
                }
                Thread.Sleep(50);
            }
        }
    }
}
