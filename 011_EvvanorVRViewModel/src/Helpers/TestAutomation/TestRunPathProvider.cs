/*
 * Builds file paths for one recorded test run inside a tests folder on the user's desktop. Every
 * name is the record id plus a file-kind suffix, with -ref added before the extension for
 * reference copies. For example, id abc and GetStatsPath(true) give
 * Desktop\tests\abc-statistics-ref.xml. GetPaths maps each TestFiles flag to its path and keeps
 * the ones that were requested. The two GetAll methods are fixed flag sets built on GetPaths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvanor.Common.DataComparer;

namespace Evvanor.VR.ViewModel.Helpers.TestAutomation
{
  public class TestRunPathProvider : ITestRunPathProvider, ITestPlayerComparerPathProvider
  {
    /// <summary>
    /// This is computed once per process and joined with backslashes, so paths follow Windows
    /// separators.
    /// </summary>
    private static readonly string recordingsDirectory =
      Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\tests";

    public TestRunPathProvider(string recordId)
    {
      Id = recordId;
    }

    public string Id { get; }

    public string GetControllerPath(bool isReference)
    {
      return recordingsDirectory + "\\" + Id + "-controller" + GetRefSuffix(isReference) + ".xml";
    }

    /// <summary>
    /// The device recording and the diff image take no reference suffix, so the same name serves
    /// both reference and replayed requests.
    /// </summary>
    public string GetRecordingPath()
    {
      return recordingsDirectory + "\\" + Id + "-device.xml";
    }

    public string GetStatsPath(bool isReference)
    {
      return recordingsDirectory + "\\" + Id + "-statistics" + GetRefSuffix(isReference) + ".xml";
    }

    public string GetScenePath(bool isReference)
    {
      return recordingsDirectory + "\\" + Id + "-scene" + GetRefSuffix(isReference) + ".xml";
    }

    public string GetImagePath(bool isReference)
    {
      return recordingsDirectory + "\\" + Id + "-screenshoot" + GetRefSuffix(isReference) + ".jpg";
    }

    public string GetDiffImagePath()
    {
      return recordingsDirectory + "\\" + Id + "-screenshoot-diff.jpg";
    }

    /// <summary>
    /// The reference set includes Device but not ImageDiff, and the replayed set below has the
    /// opposite choice.
    /// </summary>
    public List<string> GetAllReferenceFilesPaths()
    {
      TestFiles reportElements = TestFiles.Device |
        TestFiles.Controller |
        TestFiles.Scene |
        TestFiles.Image |
        TestFiles.Statistics;

      return GetPaths(reportElements, isReference: true);
    }

    public List<string> GetAllReplayedFilesPaths()
    {
      TestFiles reportElements = TestFiles.Controller |
        TestFiles.Scene |
        TestFiles.Image |
        TestFiles.ImageDiff |
        TestFiles.Statistics;

      return GetPaths(reportElements, isReference: false);
    }

    public List<string> GetPaths(TestFiles reportElements, bool isReference)
    {
      // All six paths are built on every call, whatever flags were requested.
      var elements = new Dictionary<TestFiles, string>()
      {
        { TestFiles.Controller, GetControllerPath(isReference) },
        { TestFiles.Scene, GetScenePath(isReference) },
        { TestFiles.Image, GetImagePath(isReference) },
        { TestFiles.Statistics, GetStatsPath(isReference) },
        { TestFiles.Device, GetRecordingPath() },
        { TestFiles.ImageDiff, GetDiffImagePath() },
      };

      // HasFlag keeps each entry whose flag is contained in reportElements. For example,
      // Controller | Image yields exactly the controller and screenshot paths.
      var files = elements.Where(x => reportElements.HasFlag(x.Key));
      var listOfPaths = files.Select(pair => pair.Value);

      return listOfPaths.ToList();
    }

    /// <summary>
    /// Returns -ref for reference files and an empty suffix for replayed ones.
    /// </summary>
    private static string GetRefSuffix(bool isReference)
    {
      return isReference ? "-ref" : string.Empty;
    }
  }
}
