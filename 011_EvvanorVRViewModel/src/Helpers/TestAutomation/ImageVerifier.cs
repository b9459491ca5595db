/*
 * Checks that an image file exists, has a non-zero size and is not one flat color. Each Verify
 * call replaces Report with a fresh one, so it holds only the outcome of the latest call. The
 * getter creates a report lazily if Verify has not run yet.
 */
using System.Drawing;
using System.IO;
using Evvanor.Common.DataComparer;

namespace Evvanor.VR.ViewModel.Helpers.TestAutomation
{
  public class ImageVerifier : IImageVerifier
  {
    private Report _report;
    public Report Report
    {
      get => _report ?? (_report = new Report("Image verifier report"));
      set => _report = value;
    }

    public bool Verify(string imagePath)
    {
      Report = new Report("Image verifier report");

      if (!File.Exists(imagePath))
      {
        Report.AddFailedLine("Image doesn't exist");
        return false;
      }

      // The bitmap is disposed on every return path, including the early failure return.
      using (var bmp = new Bitmap(imagePath))
      {
        // This check must come before IsImageSingleColor, which reads pixel (0,0) unconditionally.
        if (IsImageEmpty(bmp))
        {
          Report.AddFailedLine("Empty image");
          return false;
        }

        var isImageSingleColor = IsImageSingleColor(bmp);

        if (isImageSingleColor)
          Report.AddFailedLine("Single color image");
        else
          Report.AddLine("Image OK", ReportComponentStatus.SUCCESS);

        return !isImageSingleColor;
      }
    }

    private bool IsImageEmpty(Bitmap bmp)
    {
      return bmp.Size.IsEmpty;
    }

    /// <summary>
    /// Compares every pixel with the top-left one, column by column, and stops at the first
    /// difference. A 1x1 image therefore always counts as single color.
    /// </summary>
    private bool IsImageSingleColor(Bitmap bmp)
    {
      var color = bmp.GetPixel(0, 0);

      for (var i = 0; i < bmp.Width; i++)
      {
        for (var j = 0; j < bmp.Height; j++)
        {
          if (!color.Equals(bmp.GetPixel(i, j)))
          {
            return false;
          }
        }
      }

      return true;
    }
  }
}
