/*
 * Builds the dementia-test report category from compressed workout reports. Each byte array is
 * unzipped to a string and parsed as XML. Only roots whose local name matches DementiaReport.XName
 * are kept, and each is wrapped as a report. Fake builds a two-report sample through the private
 * constructor. The category has no trend: Trend wraps NaN with a "%" unit and 0 decimals, and
 * IsTrendVisible is false.
 */
namespace Evvanor.VR.WebServicesClient.Server
{
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.Xml.Linq;
  using Evvanor.Common;
  using Evvanor.Common.Services;
  using Evvanor.Common.Utility;
  using global::GalaSoft.MvvmLight;

  public class DementiaCategory : ObservableObject, ICategory
  {
    private bool _isSelected;
    private System.Collections.Generic.List<DementiaReport> _reports = new System.Collections.Generic.List<DementiaReport>();

    public DementiaCategory(System.Collections.Generic.IEnumerable<byte[]> workoutReportsCompressed)
    {
      // Replaces the pre-built list. A malformed payload makes XElement.Parse throw, so one bad
      // report stops construction. Reports with other root names are skipped without error.
      this._reports = workoutReportsCompressed
          .Select(xW => XElement.Parse(CompressionUtility.UnzipToString(xW)))
          .Where(xReport => xReport.Name.LocalName == DementiaReport.XName)
          .Select(xReport => new DementiaReport(xReport))
          .ToList();
    }

    private DementiaCategory(System.Collections.Generic.IEnumerable<DementiaReport> reports)
    {
      // Appends to the list created by the field initializer.
      this._reports.AddRange(reports);
    }

    public static DementiaCategory Fake
    {
      get
      {
        return new DementiaCategory(new System.Collections.Generic.List<DementiaReport>() { new DementiaReport(DementiaReport.SampleXElement1), new DementiaReport(DementiaReport.SampleXElement2) });
      }
    }

    public ReadOnlyCollection<DementiaReport> Reports
    {
      get
      {
        // A read-only view over the live list, so callers cannot add or remove reports.
        return this._reports.AsReadOnly();
      }
    }

    public string Name
    {
      get
      {
        return InstanceFactory.GetInstance<IDialogService>().GetText(this.NameExpressionId);
      }
    }

    public string NameExpressionId
    {
      get
      {
        return "dementiaTest";
      }
    }

    public string LogoPath
    {
      get
      {
        return PathProvider.GetEmptyImgPath();
      }
    }

    public ReportCategoryVisualStates VisualState
    {
      get
      {
        return ReportCategoryVisualStates.Specialized;
      }
    }

    public bool IsAnyResultExists
    {
      get
      {
        return this.Reports.Any();
      }
    }

    public bool IsTrendVisible { get { return false; } }

    public bool IsSelected
    {
      get
      {
        return this._isSelected;
      }

      set
      {
        this._isSelected = value;
        this.RaisePropertyChanged("IsSelected");
      }
    }

    public IRoundedValueWithUnit Trend
    {
      get
      {
        return new RoundedValueWithUnit(this.TotalTrend, "%", 0);
      }
    }

    public double TotalTrend
    {
      get
      {
        return double.NaN;
      }
    }
  }
}
