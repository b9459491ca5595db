/*
 * Stands in for a real ITestPlayerComparer. The Report is created on first read unless one was
 * set, and Compare ignores both of its arguments.
 */
using System;

namespace Evvanor.Common.DataComparer
{
    public class StubTestPlayerComparer: ITestPlayerComparer
    {
        private Report _report;
        public Report Report { get => _report ?? (_report = new Report("Hejka! This is Stub Report radio!")); set => _report = value; }

        public bool Compare(ITestPlayerComparerPathProvider pathProvider, TestFiles reportElements)
        {
            return new Random(DateTime.UtcNow.Millisecond).Next(0, 2) > 1;
        }
    }
}
