/*
 * Merges compressed per-workout XML reports into one XML tree per week, and holds one week's
 * configuration results for display. GeneratexWeeklyReports decompresses each blob and keeps only
 * roots named "Summary". It stamps every "v" record with its workout id and files each report
 * under a "Week" element keyed by the week number of its first record. Reports in the same week
 * are merged level by level: category, then statistic type, then config, then result. The instance
 * side is independent of that method: it keeps a start date and a parent, and averages the Trend
 * of whatever ConfigResults it is given.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;

namespace Evvanor.VR.WebServicesClient.Server
{
    public class WeeklyReport
    {
        private ObservableCollection<WeeklyConfigResult> _configResults;
        private DateTime _startDate;
        private StatisticTypeResults _parent;

        public WeeklyReport(StatisticTypeResults parent, DateTime startDate)
        {
            _parent = parent;
            _startDate = startDate;
        }

        /// <summary>
        /// Average over nullable doubles skips null trends and yields null when the collection is
        /// empty or every trend is null.
        /// </summary>
        public double? Trend { get { return ConfigResults.Average(e => e.Trend); } }

        public ObservableCollection<WeeklyConfigResult> ConfigResults
        {
            // Created lazily on first access, so callers always get the same non-null collection
            // to fill.
            get { return _configResults ?? (_configResults = new ObservableCollection<WeeklyConfigResult>()); }
        }

        public DateTime StartDate { get { return _startDate; } }

        /// <summary>
        /// Exactly seven days after the start, so a week starting at midnight ends at the next
        /// week's same midnight.
        /// </summary>
        public DateTime EndDate { get { return _startDate.AddDays(7); } }

        public StatisticTypeResults Parent { get { return _parent; } }

        public static List<XElement> GeneratexWeeklyReports(ObservableCollection<byte[]> workoutReportsCompressed)
        {
            // decompress
            var workoutReportsUnzipped =
                workoutReportsCompressed.Select(xW => XElement.Parse(CompressionUtility.UnzipToString(xW))).ToList();

            // exclude statistics
            var xWorkoutReports = workoutReportsUnzipped.Where(xWorkoutReport => xWorkoutReport.Name.LocalName == "Summary");

            var weekXElements = new List<XElement>();
            foreach (var xWorkoutReport in xWorkoutReports)
            {
                // The explicit cast throws if a Summary element has no workoutId attribute.
                long workoutId = (long)xWorkoutReport.Attribute("workoutId");
                int weekNumber = 0;

                var xRecords = xWorkoutReport.Descendants("v");
                foreach (var xRecord in xRecords)
                {
                    // add the workoutId attribute to all records
                    xRecord.SetAttributeValue("workoutId", workoutId);
                }
                if (xRecords != null)
                {
                    // A report without any "v" record gets no week number and is left out of the
                    // result entirely.
                    var xFirstRecord = xRecords.FirstOrDefault();
                    if (xFirstRecord != null)
                    {
                        long firstTimeTicks = (long)xFirstRecord.Attribute("t");
                        weekNumber = StaticHelpers.GetWeekNumber(firstTimeTicks);

                        // Get or create a week container
                        XElement xWeekContainer = weekXElements.FirstOrDefault(e => (int) e.Attribute("Id") == weekNumber);
                        if (xWeekContainer == null)
                        {
                            xWeekContainer = new XElement("Week", new XAttribute("Id", weekNumber));
                            weekXElements.Add(xWeekContainer);
                        }
                        // Adding an element that already has a parent makes LINQ to XML add a
                        // copy, so the decompressed report is not altered by the merge. The copy
                        // carries the workoutId attributes set above.
                        foreach (var xCategoryToBeAdded in xWorkoutReport.Elements())
                        {
                            int subCategoryId = 0;
                            var subCatId = xCategoryToBeAdded.Attribute("subCatId");
                            if (subCatId != null)
                            {
                                subCategoryId = (int) subCatId;
                            }
                            XElement xExistingCategory = null;
                            // A missing or zero subCatId matches the first category with the same
                            // name, whatever subCatId that existing category carries.
                            if (subCategoryId == 0)
                            {
                                xExistingCategory = xWeekContainer.Elements().FirstOrDefault(e => e.Name.LocalName == xCategoryToBeAdded.Name.LocalName);
                            }
                            else
                            {
                                // With a non-zero subCatId, a category merges only with one of the
                                // same name and the same subCatId. For example, two "x" categories
                                // with subCatId 3 and 5 stay separate.
                                xExistingCategory = xWeekContainer.Elements().FirstOrDefault(e => e.Name.LocalName == xCategoryToBeAdded.Name.LocalName 
                                    && e.Attribute("subCatId") != null
                                    && (int)e.Attribute("subCatId") == subCategoryId);
                            }
                            if (xExistingCategory == null)
                            {
                                xWeekContainer.Add(xCategoryToBeAdded);
                            }
                            else
                            {
                                // Only when the category already exists are its statistic types
                                // merged one at a time. A new category is added whole.
                                foreach (var xStatisticTypeToBeAdded in xCategoryToBeAdded.Elements())
                                {
                                    // The first level children should always be statisticType elements.
                                    XElement xExistingStatisticType =
                                        xExistingCategory.Elements().FirstOrDefault(e => e.Name.LocalName == xStatisticTypeToBeAdded.Name.LocalName);
                                    if (xExistingStatisticType == null)
                                    {
                                        xExistingCategory.Add(xStatisticTypeToBeAdded);
                                    }
                                    else
                                    {
                                        foreach (var xConfigToBeAdded in xStatisticTypeToBeAdded.Elements())
                                        {
                                            // The first level children should always be config elements.
                                            var xExistingConfig = xExistingStatisticType.Elements().FirstOrDefault(
                                                e =>
                                                e.Name.LocalName == xConfigToBeAdded.Name.LocalName &&
                                                (int) e.Attribute("ttId") == (int) xConfigToBeAdded.Attribute("ttId"));

                                            if (xExistingConfig == null)
                                            {
                                                xExistingStatisticType.Add(xConfigToBeAdded);
                                            }
                                            else
                                            {
                                                foreach (var xResultToBeAdded in xConfigToBeAdded.Elements())
                                                {
                                                    var xExistingResults = xExistingConfig.Elements().FirstOrDefault(
                                                        e => (long) e.Attribute("t") == (long) xResultToBeAdded.Attribute("t"));
                                                    if (xExistingResults == null)
                                                    {
                                                        xExistingConfig.Add(xResultToBeAdded);
                                                    }
                                                    // else drop
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            weekXElements.Reverse(); // otherwise they are inverted
            return weekXElements;
        }
    }
}
