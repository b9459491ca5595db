/*
 * Checks the reference recordings of a test run against expectations. If the controller flag is
 * set, the controller file must exist and reach its declared frame rate. If the statistics flag is
 * set, the statistics file must contain every statistic declared by the therapeutic task and its
 * control mode. A part whose flag is not set counts as passing. Verify resets Report and then runs
 * the controller check before the statistics check.
 */
using Evvanor.Common.DataComparer;
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Linq;

using static System.Enum;

namespace Evvanor.VR.ViewModel.Helpers.TestAutomation
{
  public class ReferenceDataVerifier : IReferenceDataVerifier
  {
    private Report _report;
    public Report Report
    {
      get => _report ?? (_report = new Report("Reference data verifier report"));
      set => _report = value;
    }

    public bool Verify(ITestRunPathProvider pathProvider, TestFiles reportElements, TherapeuticTask tt)
    {
      #region methods

      // Local functions capture pathProvider, reportElements and tt, so they share Verify's
      // arguments without extra parameters.
      bool IsControllerValid()
      {
        if (!reportElements.HasFlag(TestFiles.Controller))
        {
          return true;
        }

        var controllerPath = pathProvider.GetControllerPath(true);

        if (!global::System.IO.File.Exists(controllerPath))
        {
          Report.AddFailedLine($"NO CONTROLLER TEXT FILE: {controllerPath}");
          return false;
        }

        // Parsing sits outside any try block, so a malformed controller file throws out of Verify
        // instead of being reported.
        var controllerData = ControllerData.Parse(controllerPath);

        return CheckTimes(controllerData);
      }

      bool AreStatisticsValid()
      {
        if (!reportElements.HasFlag(TestFiles.Statistics))
        {
          return true;
        }

        var statsPath = pathProvider.GetStatsPath(true);

        if (!global::System.IO.File.Exists(statsPath))
        {
          Report.AddFailedLine($"NO STATISTICS FILE: {statsPath}");
          return false;
        }

        var receivedStatistics = StatisticDataParser.Parse(statsPath);

        return AreAllStatisticsDelivered(tt, receivedStatistics);
      }

      #endregion

      Report = new Report("Reference data verifier report");

      // The && short-circuits: when the controller check fails, the statistics file is not checked
      // or reported at all.
      return IsControllerValid() && AreStatisticsValid();
    }

    private bool CheckTimes(ControllerData controllerData)
    {
      var isDeclaredFpsAchievedInController = TimeComparer.IsDeclaredFPSAchieved(controllerData);

      Report.AddLine($"Declared fps achieved: {isDeclaredFpsAchievedInController}", isDeclaredFpsAchievedInController);

      return isDeclaredFpsAchievedInController;
    }

    /// <summary>
    /// Two conditions must both hold: equal counts, and every expected statistic present, matched
    /// by category and type strings. With 3 expected and 3 received but one received entry
    /// duplicated, the count passes and the presence check fails. With 3 expected and 4 received
    /// that include all 3, the presence check passes and the count fails.
    /// </summary>
    private bool AreAllStatisticsDelivered(WebServicesClient.Server.TherapeuticTask tt, global::System.Collections.Generic.List<StatisticSequence> receivedStatistics)
    {
      try
      {
        var expectedStatistics = tt.GetStatistics().Concat(tt.ControlMode.GetStatistics()).ToList();
        var status = receivedStatistics.Count == expectedStatistics.Count;

        if (!status)
        {
          Report.AddFailedLine($"Different number of statistics: expected length: {expectedStatistics.Count}, received length: {receivedStatistics.Count}");
        }

        // The &= still evaluates All even when the count already failed, so missing statistics are
        // reported in either case. All stops at the first missing entry, so only that one is
        // logged.
        status &= expectedStatistics.All(
          expStat =>
          {
            var s = receivedStatistics.Any(sq => sq.CategoryId == expStat.Category.ToString() && sq.Type == expStat.Type.ToString());

            if (!s)
            {
              Report.AddFailedLine("Missing statistic: " + expStat.FullDescription);
            }

            return s;
          });

        Report.AddLine($"Are all statistics delivered: {status}", status);

        return status;
      }
      catch (Exception e)
      {
        Report.AddFailedLine($"All statistics delivered: {false}, exception: {e}");
        return false;
      }
    }
  }
}
