/*
 * Wraps one statistic result for display in a category report, passing its id, parent category,
 * trend, score and sample count through to the view and looking up logo, name and unit by category
 * and id. RelativeHeight is not computed here; the category presenter writes it when it filters
 * its list.
 */
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using System.Linq;

namespace Evvanor.VR.ViewModel.AppTherapist
{
  public class ReportPatientStatisticPresenter
  {
    private ReportPatientStatisticResults _reportPatientStatisticResults;

    protected ReportPatientStatisticPresenter() { }

    public ReportPatientStatisticPresenter(ReportPatientStatisticResults reportPatientStatisticResults)
    {
      _reportPatientStatisticResults = reportPatientStatisticResults;
    }

    public static ReportPatientStatisticPresenter Fake()
    {
      return new ReportPatientStatisticPresenter(new ReportPatientStatisticResults(
        ReportCategory.Fake(StatisticCategories.Weight, 1, 4, 2, 4).StatisticTypes.FirstOrDefault()
        ))
      {
        RelativeHeight = 0.04
      };
    }

    public double RelativeHeight
    {
      get;
      set;
    }

    public ReportPatientStatisticResults ReportPatientStatisticResults => _reportPatientStatisticResults;

    public string LogoPath
    {
      get
      {
        return StatisticHelpers.GetRelativeLogoPath(ParentType,Id);
      }
    }

    /// <summary>
    /// Returns the statistic's name only when its logo path ends in empty.png, otherwise an empty
    /// string.
    /// </summary>
    public string Name
    {
      get
      {
        if (LogoPath.EndsWith("empty.png"))
        {
          return StatisticTypeResults.GetName(ReportPatientStatisticResults.ParentType, ReportPatientStatisticResults.Id);
        }
        else
        {
          return "";
        }
      }
    }

    public string Unit
    {
      get
      {
        return StatisticHelpers.GetUnit(ReportPatientStatisticResults.ParentType, ReportPatientStatisticResults.Id);
      }
    }

    /// <summary>
    /// Rebuilt on each read from TotalTrend with a percent unit; the category presenter filters and
    /// sorts on its rounded value and IsNan.
    /// </summary>
    public IRoundedValueWithUnit Trend => new RoundedValueWithUnit(ReportPatientStatisticResults.TotalTrend, "%");

    public int TrendSamplesCount => ReportPatientStatisticResults.TrendSamplesCount;
    public double LastScore => ReportPatientStatisticResults.LastScore;
    public StatisticCategories ParentType => ReportPatientStatisticResults.ParentType;

    public bool IsLastScoreVisible => ReportPatientStatisticResults.IsLastScoreMeaningful();

    public int Id => ReportPatientStatisticResults.Id;

  }
}
