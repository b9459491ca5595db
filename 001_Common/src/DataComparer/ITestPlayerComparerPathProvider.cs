/*
 * Supplies reference or non-reference paths for controller, stats, scene and image files, plus a
 * diff-image path.
 */
namespace Evvanor.Common.DataComparer
{
    public interface ITestPlayerComparerPathProvider
    {
        string GetControllerPath(bool isReference);
        string GetStatsPath(bool isReference);
        string GetScenePath(bool isReference);
        string GetImagePath(bool isReference);
        string GetDiffImagePath();
    }
}
