/*
 * Adds a table of contents to the brochure model, plus static layout values for the first line
 * position, maximum line count and line height; AddSectionToTOC passes entries straight to it.
 */
using Evvanor.VR.ViewModel.Helpers;

namespace Evvanor.VR.ViewModel
{
    public abstract class BrochureWithTOCPrintOutModel : BrochurePrintOutModel
    {
        public static double firstLineY = 88;
        public static int MaxNoLines = 38;
        public static float LineHeight = 17.5f;

        public TableOfContent TableOfContent { get; protected set; }

        public BrochureWithTOCPrintOutModel()
            :base() { }

        protected void AddSectionToTOC(string sectionName, TOCLevels level, int pageNumber)
        {
            // Requires TableOfContent to have been assigned by a derived class beforehand.
            TableOfContent.Add(sectionName, pageNumber, level);
        }
    }
}
