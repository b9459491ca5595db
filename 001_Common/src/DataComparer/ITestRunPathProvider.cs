/*
 * Identifies a test run by Id and resolves its paths: reference or non-reference paths per file
 * kind, a recording and diff-image path, and lists of all reference, all replayed, or selected
 * TestFiles paths.
 */
using System.Collections.Generic;

namespace Evvanor.Common.DataComparer
{
    public interface ITestRunPathProvider
    {
        string Id { get; }
        string GetControllerPath(bool isReference);
        string GetRecordingPath();
        string GetStatsPath(bool isReference);
        string GetScenePath(bool isReference);
        string GetImagePath(bool isReference);
        string GetDiffImagePath();
        List<string> GetAllReferenceFilesPaths();
        List<string> GetAllReplayedFilesPaths();
        List<string> GetPaths(TestFiles reportElements, bool isReference);
    }
}
