/*
 * Declares a comparison of selected test files through a path provider, exposing a Report.
 */
namespace Evvanor.Common.DataComparer
{
    public interface ITestPlayerComparer
    {
        Report Report { get; }
        bool Compare(ITestPlayerComparerPathProvider pathProvider, TestFiles reportElements);
    }
}
