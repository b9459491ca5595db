/*
 * Builds and holds one report category: its weekly statistic results, notes and configs, plus
 * values derived from them for data binding. CreateReportCategories reads compressed weekly
 * reports as XML, walking week, category, statistic type and config elements, and merges each
 * element into an existing object by key before SortReportCategories filters and orders the
 * result. BoundCopyToPeriod makes a new category clipped to a date range through a chain of
 * protected helpers; notes and statistic types are copied first, and configs last, because configs
 * are filtered by the ids found in the copied statistics. ConfigsInSelectedStatisticTypes and the
 * ActiveTimeFrame properties depend on the IsSelected flag of each statistic type. Static helpers
 * give display texts and fake sample data.
 */
using GalaSoft.MvvmLight;
using Evvanor.Common;
using Evvanor.VR.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.Common.Services;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// I thought about serialization to xml but I decided not to be to deep in it
    /// because I want to keep as many as possible in data in memory to don't load
    /// it multiple times. It would be ok probably for stats now but in future it
    /// can be some problems.
    /// </summary>
    public class ReportCategory : ObservableObject, IReportCategory, ICategory
    {
        #region Protected Fields

        /// <summary>
        /// Zero means no subcategory. Name appends the value only when it is not zero, and
        /// CreateReportCategories uses the pair (Type, SubId) as the key that merges elements
        /// across weeks.
        /// </summary>
        protected int _subId;
        protected StatisticCategories _type;
        /// <summary>
        /// Stored by reference, so CreateReportCategories gives every category it creates in one
        /// call the same notes collection; stays null until the Notes getter creates an empty one.
        /// </summary>
        protected ObservableCollection<Note> _notes;
        protected ObservableCollection<StatisticTypeResults> _statisticTypes;
        /// <summary>
        /// When filled by CreateReportCategories, each (Id, StatisticTypeId) pair appears once
        /// here; ConfigsInSelectedStatisticTypes looks pairs up with Single, which throws on zero
        /// or several matches.
        /// </summary>
        protected ObservableCollection<Config> _allConfigs;

        protected bool _isSelected;

        #endregion

        #region Constructors 

        /// <summary>
        /// The notes collection is stored as given, not copied; a null argument stays null until
        /// Notes is first read.
        /// </summary>
        public ReportCategory(StatisticCategories type, int subId = 0, ObservableCollection<Note> notes = null)
        {
            _type = type;
            _subId = subId;
            _notes = notes;
        }

        /// <summary>
        /// Leaves Type at the enum's default value and all collections null; the lazy getters of
        /// Notes, StatisticTypes and AllConfigs create them on first access.
        /// </summary>
        protected ReportCategory()
        {
        }

        #endregion Constructors

        #region Public Properties

        public StatisticCategories Type
        {
            get { return _type; }
        }

        public int SubId
        {
            get { return _subId; }
        }

        public ObservableCollection<Note> Notes
        {
            get { return _notes ?? (_notes = new ObservableCollection<Note>()); }
        }

        /// <summary>
        /// True as soon as at least one statistic type exists, even one without weekly reports;
        /// IsTrendVisible forwards this value.
        /// </summary>
        public virtual bool IsAnyResultExists
        {
            get { return StatisticTypes.Any(); }
        }

        /// <summary>
        /// Created lazily. CreateReportCategories inserts items so that they stay in ascending Id
        /// order.
        /// </summary>
        public ObservableCollection<StatisticTypeResults> StatisticTypes

        {
            get
            {
                if (_statisticTypes == null)
                {
                    _statisticTypes = new ObservableCollection<StatisticTypeResults>();
                }
                return _statisticTypes;
            }
        }

        /// <summary>
        /// Builds the resource key from the integer value of Type; see GetCategoryNameExpressionId.
        /// </summary>
        public virtual string NameExpressionId
        {
            get
            {
                return GetCategoryNameExpressionId(Type);
            }
        }

        /// <summary>
        /// The logo path is looked up by the integer value of Type.
        /// </summary>
        public virtual string LogoPath
        {
            get { return global::Evvanor.Common.Utility.PathProvider.GetCategoryLogoPath((int)Type); }
        }

        public ReportCategoryGenre Genre
        {
            get 
            {
                // Depends on enum order: every value at or above CAT_SPE_UNKNOWN counts as
                // specialized. VisualState uses the same boundary.
                if (Type >= StatisticCategories.CAT_SPE_UNKNOWN)
                {
                    return ReportCategoryGenre.Specialized;
                }
                else
                {
                    return ReportCategoryGenre.Normal;
                }
            }
        }

        public virtual string Name
        {
            get
            {
                // For example, a category whose text is "Balance" with SubId 3 shows as "Balance
                // (3)".
                string name = GetCategoryName(Type);
                if (SubId != 0)
                {
                    name += string.Format(" ({0})", SubId);
                }
                return name;
            }
        }

        public virtual ReportCategoryVisualStates VisualState
        {
            get
            {
                if (Type < StatisticCategories.CAT_SPE_UNKNOWN)
                {
                    return ReportCategoryVisualStates.Normal;
                }
                return ReportCategoryVisualStates.Specialized;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            // Raises PropertyChanged on every set, even when the value does not change.
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public bool IsTrendVisible
        {
            get { return IsAnyResultExists; }
        }

        public double TotalTrend
        {
            get
            {
                // Averages only the trends that are numbers. Trends 4, NaN and 8 give 6; no
                // statistic types, or only NaN trends, give NaN.
                var trends = StatisticTypes.Where(statistic => !double.IsNaN(statistic.Trend))
                                           .Select(statistic => statistic.Trend)
                                           .ToList();
                if (!trends.Any())
                {
                    return double.NaN;
                }
                return trends.Average();
            }
        }

        public IRoundedValueWithUnit Trend
        {
            // A new object is built on each read, so it always reflects the current
            // StatisticTypes.
            get { return new RoundedValueWithUnit(TotalTrend, "%", 0); }
        }

        public ObservableCollection<Config> ConfigsInSelectedStatisticTypes
        {
            // Builds a new collection on each read. For every selected statistic type it gathers
            // config ids from all weekly reports, skips pairs already added, and resolves each
            // pair through AllConfigs. Since the result is not tracked, bindings refresh only when
            // NotifySelectedStatisticTypesChanged is called.
            get
            {
                var configs = new ObservableCollection<Config>();
                foreach (var statisticTypeResult in StatisticTypes.Where(e => e.IsSelected))
                {
                    var configIds = statisticTypeResult.WeeklyReports.SelectMany(e => e.ConfigResults).Select(e => e.ConfigId);
                    foreach (var configId in configIds)
                    {
                        if (!configs.Any(e => e.Id == configId && e.StatisticTypeId == statisticTypeResult.Id))
                        {
                            Config config = AllConfigs.Single(e => e.Id == configId && e.StatisticTypeId == statisticTypeResult.Id);
                            configs.Add(config);
                        }
                    }
                }
                return configs;
            }
        }

        public DateTime ActiveTimeFrameStart
        {
            get
            {
                // Earliest StartDate among the weekly reports of the selected statistic types;
                // DateTime.MaxValue when nothing is selected or the selection has no reports.
                DateTime start = DateTime.MaxValue;
                var reports = StatisticTypes.Where(e => e.IsSelected).SelectMany(e => e.WeeklyReports);
                if (reports.Any())
                {
                    start = reports.Min(e => e.StartDate);
                }
                return start;
            }
        }

        public DateTime ActiveTimeFrameEnd
        {
            get
            {
                // The latest report StartDate plus seven days, so the end lies one week after the
                // start of the last week. With nothing selected this is DateTime.MinValue plus
                // seven days.
                DateTime end = DateTime.MinValue;
                var reports = StatisticTypes.Where(e => e.IsSelected).SelectMany(e => e.WeeklyReports);
                if (reports.Any())
                {
                    end = reports.Max(e => e.StartDate);
                }
                return end.AddDays(7);
            }
        }

        public int ActiveTimeFrameWeeks
        {
            // Example: start January 1 and last report starting January 15 give an end of January
            // 22, so 21 days and 3 weeks. With nothing selected, end is before start and the count
            // is negative.
            get { return ActiveTimeFrameEnd.Subtract(ActiveTimeFrameStart).Days / 7; }
        }

        #endregion

        #region ICategory implementation

        public ObservableCollection<Config> AllConfigs
        {
            get { return _allConfigs ?? (_allConfigs = new ObservableCollection<Config>()); }
        }

        #endregion

        /// <summary>
        /// Callers must invoke this after changing IsSelected on statistic types; it raises the
        /// change only for ConfigsInSelectedStatisticTypes, not for the ActiveTimeFrame properties.
        /// </summary>
        public void NotifySelectedStatisticTypesChanged()
        {
            RaisePropertyChanged("ConfigsInSelectedStatisticTypes");
        }

        #region Copying and cutting data

        #region Copies to period

        /// <summary>
        /// The copy starts unselected and keeps Type and SubId. Statistics must be added before
        /// configs, because AddNewUniqueConfigsIfIsInStatistics keeps only configs whose ids occur
        /// in the copy's statistic types.
        /// </summary>
        public virtual IReportCategory BoundCopyToPeriod(DateTime dateFrom, DateTime dateTo)
        {
            ObservableCollection<Note> notes = BoundNotesToPeriod(Notes, dateFrom, dateTo);
            ReportCategory copy = new ReportCategory(Type, SubId, notes);
            AddNewBoundedStatistics(copy, StatisticTypes, dateFrom, dateTo);
            AddNewUniqueConfigsIfIsInStatistics(copy, AllConfigs);
            return copy;
        }

        /// <summary>
        /// Each note is copied, so the copy shares no Note objects with the source. Notes with no
        /// assigned day inside the range are dropped.
        /// </summary>
        protected ObservableCollection<Note> BoundNotesToPeriod(ObservableCollection<Note> notes, DateTime dateFrom, DateTime dateTo)
        {
            var copyOfNotes = new ObservableCollection<Note>();
            for (int i = 0; i < notes.Count; i++)
            {
                Note copy = CopyNoteToPeriod(notes[i], dateFrom, dateTo);

                if (copy.DaysAssignedTo.Any()) copyOfNotes.Add(copy);
            }
            return copyOfNotes;
        }

        protected Note CopyNoteToPeriod(Note note, DateTime dateFrom, DateTime dateTo)
        {
            // Both bounds are inclusive and compared with their time of day, unlike the weekly
            // report filter, which compares dates only.
            List<DateTime> days = note.DaysAssignedTo.Where(d => d >= dateFrom && d <= dateTo).ToList();

            // Only these fields are carried over; the day list is a new collection holding just
            // the days in range.
            Note copy = new Note() { AuthorFirstName = note.AuthorFirstName, AuthorLastName = note.AuthorLastName, Created = note.Created, LastUpdate = note.LastUpdate, Text = note.Text, DaysAssignedTo = new ObservableCollection<DateTime>(days) };

            return copy;
        }

        protected void AddNewUniqueConfigsIfIsInStatistics(IReportCategory parent, IEnumerable<Config> configs)
        {
            // The id query is lazy and runs again for every config tested. Configs are matched on
            // Id alone, not on StatisticTypeId.
            var allConfigsId = parent.StatisticTypes.SelectMany(s => s.GetAllConfigIds());

            foreach (var config in configs.Where(c => allConfigsId.Contains(c.Id)))
            {
                // Each kept config is copied through CopyFor and attached to the new parent.
                parent.AllConfigs.Add(config.CopyFor(parent));
            }
        }

        protected void AddNewBoundedStatistics(IReportCategory parent, ObservableCollection<StatisticTypeResults> statistics, DateTime dateFrom, DateTime dateTo)
        {
            foreach (var statistic in statistics)
            {
                AddNewBoundedStatistic(parent, statistic, dateFrom, dateTo);
            }
        }

        protected void AddNewBoundedStatistic(IReportCategory parent, StatisticTypeResults statistic, DateTime dateFrom, DateTime dateTo)
        {
            // The copy keeps the statistic Id and points to the new parent category.
            var copy = new StatisticTypeResults(parent, statistic.Id);

            foreach (var report in statistic.WeeklyReports)
            {
                // A week is kept when it overlaps the range by date. With dateFrom on the 10th, a
                // report ending on the 10th is skipped, while one ending on the 11th is kept.
                if (report.StartDate.Date > dateTo.Date) continue;

                if (report.EndDate.Date <= dateFrom.Date) continue;

                AddNewBoundedWeeklyReports(copy, report, dateFrom, dateTo);
            }

            // Statistic types with no week left in the range are left out of the copy.
            if (copy.WeeklyReports.Any())
            {
                parent.StatisticTypes.Add(copy);
            }
        }

        protected void AddNewBoundedWeeklyReports(StatisticTypeResults parent, WeeklyReport report, DateTime dateFrom, DateTime dateTo)
        {
            // The copied week keeps the original StartDate and is added to the parent after all
            // its config results are copied.
            var copy = new WeeklyReport(parent, report.StartDate);

            foreach (var config in report.ConfigResults)
            {
                AddNewBoundedConfigResults(copy, config, dateFrom, dateTo);
            }

            parent.WeeklyReports.Add(copy);
        }

        protected void AddNewBoundedConfigResults(WeeklyReport parent, WeeklyConfigResult config, DateTime dateFrom, DateTime dateTo)
        {
            // Clipping each result to the range is done by WeeklyConfigResult.BoundedCopyFor.
            var copy = config.BoundedCopyFor(parent, dateFrom, dateTo);

            parent.ConfigResults.Add(copy);
        }

        #endregion Copies to period
        #endregion Copying and cutting data

        #region Creating of report categories

        public static ObservableCollection<ReportCategory> CreateReportCategories(ObservableCollection<byte[]> workoutReportsCompressed, ObservableCollection<Note> notesToInclude = null)
        {
            // A null argument is replaced by one empty collection, which all categories created in
            // this call then share.
            if (notesToInclude == null)
                notesToInclude = new ObservableCollection<Note>();

            ObservableCollection<ReportCategory> list = new ObservableCollection<ReportCategory>();

            #region For each weekly report(weeks from 1-52)
            var weeklyReports = WeeklyReport.GeneratexWeeklyReports(workoutReportsCompressed);
            foreach (XElement weekReportDoc in weeklyReports)
            {
                int weekId = (int)weekReportDoc.Attribute("Id");
                // Each week element must carry an integer Id attribute; its start date comes from
                // StaticHelpers.GetWeekStartDate.
                var weekStartDate = StaticHelpers.GetWeekStartDate(weekId);

                #region For each category inside weekly report
                foreach (XElement categoryXElement in weekReportDoc.Elements())
                {
                    // Element names look like "CAT_" followed by a number. A name that is not a
                    // number throws, and so does one outside the Int16 range; Enum.Parse accepts
                    // numeric strings even when the enum defines no such value.
                    int catId = Convert.ToInt16(categoryXElement.Name.LocalName.Replace("CAT_", ""));
                    StatisticCategories categoryType = (StatisticCategories)Enum.Parse(typeof(StatisticCategories), catId.ToString());
                    int subCategoryId = 0;
                    // A missing subCatId attribute means subcategory 0.
                    var subId = categoryXElement.Attribute("subCatId");
                    if (subId != null)
                    {
                        subCategoryId = (int)subId;
                    }
                    // Looking up by Type and SubId merges the same category from different weeks
                    // into one object.
                    var category = list.FirstOrDefault(rc => rc.Type == categoryType
                                                                && rc.SubId == subCategoryId);
                    if (category == null)
                    {
                        category = new ReportCategory(categoryType, subCategoryId, notesToInclude);
                        list.Add(category);
                    }

                    #region For each statistic type in category
                    foreach (XElement statisticTypeXElement in categoryXElement.Elements())
                    {
                        // Statistic type elements are named "ST_" followed by a number and are
                        // parsed like category names.
                        int statisticTypeId = Convert.ToInt16(statisticTypeXElement.Name.LocalName.Replace("ST_", ""));
                        var statisticType = category.StatisticTypes.FirstOrDefault(st => st.Id == statisticTypeId);
                        if (statisticType == null)
                        {
                            statisticType = new StatisticTypeResults(category, statisticTypeId);

                            // Keeps StatisticTypes sorted by Id: with ids 1, 3 and 7 present, a
                            // new id 5 is inserted before 7, at the index reported by
                            // IndexInParentingCollection; with no larger id it is appended.
                            var placeBefore = category.StatisticTypes.FirstOrDefault(e => e.Id > statisticTypeId);
                            if (placeBefore == null)
                            {
                                category.StatisticTypes.Add(statisticType);
                            }
                            else
                            {
                                category.StatisticTypes.Insert(placeBefore.IndexInParentingCollection, statisticType);
                            }
                        }
                        // Weekly reports are keyed by start date, so repeated elements for the
                        // same week merge into one report.
                        var weeklyReport = statisticType.WeeklyReports.FirstOrDefault(wr => wr.StartDate == weekStartDate);
                        if (weeklyReport == null)
                        {
                            weeklyReport = new WeeklyReport(statisticType, weekStartDate);
                            statisticType.WeeklyReports.Add(weeklyReport);
                        }

                        #region For configs inside statistic type
                        foreach (XElement configXElement in statisticTypeXElement.Elements())
                        {
                            // The config id stays a string with the "CFG_" prefix removed. Casting
                            // a missing ttId or cmId attribute to int throws, while a missing lId
                            // gives null and an unreadable htId falls back to
                            // HardwareType.Unknown.
                            var configId = configXElement.Name.LocalName.Replace("CFG_", "");
                            int therapeuticTaskId = (int)configXElement.Attribute("ttId");
                            int controlModeId = (int)configXElement.Attribute("cmId");
                            string levelId = (string)configXElement.Attribute("lId");

                            var hardwareType = StaticHelpers.ParseEnum<HardwareType>((string)configXElement.Attribute("htId"), HardwareType.Unknown);
                            // Every config element adds a weekly result, but a Config is
                            // registered only once per (Id, StatisticTypeId) pair, using the
                            // attributes of its first occurrence.
                            var weeklyConfigResult = new WeeklyConfigResult(weeklyReport, configXElement);
                            weeklyReport.ConfigResults.Add(weeklyConfigResult);

							if (!category.AllConfigs.Any(
								c => c.Id == configId
									&& c.StatisticTypeId == statisticTypeId))
							{
								Config config = new Config(
									category, 
									configId, 
									statisticTypeId, 
									therapeuticTaskId, 
									controlModeId, 
									hardwareType, 
									levelId);
								category.AllConfigs.Add(config);
							}
                        }
                        #endregion

                    }
                    #endregion
                }
                #endregion
            }
            #endregion

            // Sorting also drops categories, so the returned list can be shorter than the one
            // built above.
            return SortReportCategories(list);
        }

        /// <summary>
        /// Sort Categories according to list : CategoryTypes
        /// </summary>
        private static ObservableCollection<ReportCategory> SortReportCategories(ObservableCollection<ReportCategory> list)
        {
            // Orders categories by the position of their Type in GetAllCategoriesTypes. Types not
            // in that list, and categories without statistic types, are dropped. Categories
            // sharing a Type keep their order of first appearance.
            var sortedList = new ObservableCollection<ReportCategory>();
            foreach (var type in GetAllCategoriesTypes())
            {
                foreach (var item in list.Where(e => e.Type == type && e.StatisticTypes.Count > 0))
                {
                    sortedList.Add(item);

                }
            }
            return sortedList ;
        }

        
        #endregion Creating of report categories



        public static List<StatisticCategories> GetAllCategoriesTypes()
        {
            // A new list is built on each call; its order is the display order used by
            // SortReportCategories, with the specialized types first.
            return new List<StatisticCategories>() 
            {
                StatisticCategories.CAT_SPE_CSD,
                StatisticCategories.CAT_SPE_BFK,
                StatisticCategories.CAT_SPE_CFD,
                StatisticCategories.CAT_SPE_REA,
                StatisticCategories.CAT_SPE_CRH,
                StatisticCategories.CAT_SPE_CHK,
                StatisticCategories.CAT_SPE_BCK,
                StatisticCategories.CAT_SPE_CFV,
                StatisticCategories.CAT_SPE_CER,
                StatisticCategories.CAT_SPE_CDV,
                StatisticCategories.CAT_SPE_CKX,
                StatisticCategories.CAT_FMP_TI_HHD_RE,
                StatisticCategories.CAT_FMP_TI_HHD_MT,
                StatisticCategories.CAT_FMP_TI_VHD_MT,
                StatisticCategories.CAT_FMP_TI_SVHD_MT,
                StatisticCategories.CAT_AV,
                StatisticCategories.CAT_TT_TI_BALL_TT,
                StatisticCategories.CAT_BAL_COP_ML,
                StatisticCategories.CAT_TT_TI_FORW_TT,
                StatisticCategories.CAT_TT_TI_VERT_TT,
                StatisticCategories.CAT_TT_TI_SIDE_TT,
                StatisticCategories.CAT_TT_TI_OBL_TT,
                StatisticCategories.CAT_HR,
                StatisticCategories.CAT_TT_PTS,
            };
        }

        public static string GetCategoryNameExpressionId(StatisticCategories categoryType)
        {
            // For example, a type whose integer value is 5 gives "therapeuticTaskCategory5Name".
            return "therapeuticTaskCategory" + ((int)categoryType).ToString() + "Name";
        }

        public static string GetCategoryName(StatisticCategories categoryType)
        {
            string expressionId = GetCategoryNameExpressionId(categoryType);
            // The dialog service is resolved from InstanceFactory on every call, with null as the
            // argument.
            return InstanceFactory.GetInstance<IDialogService>(null).GetText(expressionId);
        }

        /// <summary>
        /// Gets the info about measure equivalent to value ("speed", "number", "height"...). 
        /// It is used in results boxes for information.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns>Text equivalent to resource "valueMeasureInContextOf".</returns>
        public static string GetMeasureValueInfo(StatisticCategories category, IDialogService dialogService)
        {
            // Chooses a category-specific text key. CAT_AV and CAT_SPE_CKX share one key, and any
            // category without a case returns null.
            switch (category)
            {
                case StatisticCategories.CAT_FMP_TI_HHD_RE:
                    return dialogService.GetText("followingAngles");
                case StatisticCategories.CAT_BAL_COP_ML:
                    return dialogService.GetText("balanceMeasuredValue");
                case StatisticCategories.CAT_FMP_TI_HHD_MT:
                    return dialogService.GetText("movementTimesInFollowingMovementPatterns");
                case StatisticCategories.CAT_FMP_TI_SVHD_MT:
                    return dialogService.GetText("speedInFollowingMovementPatterns");
                case StatisticCategories.CAT_AV:
                case StatisticCategories.CAT_SPE_CKX:
                    return dialogService.GetText("strengthInFollowingMovementPatterns");
                case StatisticCategories.CAT_HR:
                    return dialogService.GetText("heartRateInFollowingTherapeuticTasks");
                case StatisticCategories.CAT_TT_PTS:
                    return dialogService.GetText("totalPointsInFollowingTherapeuticTasks");
                default:
                    return null;
            }
        }

        public static List<IReportCategory> GetFakeCategories()
        {
            // Every fake statistic type gets this many weeks of results.
            int statisticWeeksNumber = 4;

            // Each category starts with one statistic type through Fake, and the calls below add
            // more to the same object.
            var kneesEx = Fake(StatisticCategories.CAT_FMP_TI_HHD_RE, 23, statisticWeeksNumber, 50, 3);
            StatisticTypeResults.AddFakeResultsToCategory(kneesEx, 21, statisticWeeksNumber, 45, 3);
            StatisticTypeResults.AddFakeResultsToCategory(kneesEx, 22, statisticWeeksNumber, 46, 2);
            StatisticTypeResults.AddFakeResultsToCategory(kneesEx, 1, statisticWeeksNumber, 75, 2);
            StatisticTypeResults.AddFakeResultsToCategory(kneesEx, 2, statisticWeeksNumber, 70, 2);

            var fakeMRID = Fake(StatisticCategories.CAT_FMP_TI_HHD_MT, 1, statisticWeeksNumber, 1100, -25);
            StatisticTypeResults.AddFakeResultsToCategory(fakeMRID, 2, statisticWeeksNumber, 1250, -15);
            StatisticTypeResults.AddFakeResultsToCategory(fakeMRID, 5, statisticWeeksNumber, 1350, -15);
            StatisticTypeResults.AddFakeResultsToCategory(fakeMRID, 6, statisticWeeksNumber, 1290, 15);
           
            var fakeMRVD = Fake(StatisticCategories.CAT_FMP_TI_VHD_MT, 1, statisticWeeksNumber, 60, 4); 
            StatisticTypeResults.AddFakeResultsToCategory(fakeMRVD, 2, statisticWeeksNumber, 45, 4);
            StatisticTypeResults.AddFakeResultsToCategory(fakeMRVD, 3, statisticWeeksNumber, 35, 3);

            var fakeMRVSD = Fake(StatisticCategories.CAT_FMP_TI_SVHD_MT, 1, statisticWeeksNumber, 60, 4);
            StatisticTypeResults.AddFakeResultsToCategory(fakeMRVSD, 2, statisticWeeksNumber, 45, 4);
            StatisticTypeResults.AddFakeResultsToCategory(fakeMRVSD, 3, statisticWeeksNumber, 35, 3);

            // The categories built with new ReportCategory have no statistic types, so
            // IsAnyResultExists and IsTrendVisible are false for them.
            var categories = new List<IReportCategory>() {
                kneesEx, 
                fakeMRID,
                fakeMRVD,
                fakeMRVSD,
                Fake(StatisticCategories.CAT_TT_TI_BALL_TT, 1, statisticWeeksNumber, 60, 4),
                Fake(StatisticCategories.CAT_BAL_COP_ML, 1, statisticWeeksNumber, 88, 1),
                Fake(StatisticCategories.CAT_TT_PTS, 1, statisticWeeksNumber, 55, 5),    
                new ReportCategory(StatisticCategories.CAT_AV),
                new ReportCategory(StatisticCategories.CAT_TT_TI_FORW_TT),
                new ReportCategory(StatisticCategories.CAT_TT_TI_VERT_TT),
                new ReportCategory(StatisticCategories.CAT_TT_TI_SIDE_TT),
                new ReportCategory(StatisticCategories.CAT_TT_TI_OBL_TT),
                new ReportCategory(StatisticCategories.CAT_HR)
            };

            return categories;
        }

        public static ReportCategory Fake(StatisticCategories category, int statisticType, int weeksNumber, int startResult, int stepResult)
        {
            // The category has SubId 0 and no notes; its one statistic type is filled by
            // StatisticTypeResults.AddFakeResultsToCategory.
            var parent = new ReportCategory(category);
            StatisticTypeResults.AddFakeResultsToCategory(parent, statisticType, weeksNumber, startResult, stepResult);
            return parent;
        }

        public static List<IReportCategory> GetFakeSpecializedCategories()
        {
            int statisticWeeksNumber = 4;
            int startResult = 30;
            int stepResult = 2;
            // Mixes two filled specialized categories, empty ones, and TtBasedPseudoReportCategory
            // instances built from pseudo categories.
            return new List<IReportCategory>() { 
                Fake(StatisticCategories.CAT_SPE_CRH, 1, statisticWeeksNumber, startResult, stepResult), 
                Fake(StatisticCategories.CAT_SPE_BCK, 1, statisticWeeksNumber, startResult, stepResult), 
                new ReportCategory(StatisticCategories.CAT_SPE_CSD), 
                new ReportCategory(StatisticCategories.CAT_SPE_BFK),
                new ReportCategory(StatisticCategories.CAT_SPE_CFD), 
                new ReportCategory(StatisticCategories.CAT_SPE_REA), 
                new ReportCategory(StatisticCategories.CAT_SPE_CHK),
                new ReportCategory(StatisticCategories.CAT_SPE_CFV),
                new ReportCategory(StatisticCategories.CAT_SPE_CDV), 
                new ReportCategory(StatisticCategories.CAT_SPE_CKX),
                new TtBasedPseudoReportCategory(PseudoCategories.PcsSpecializedTaskGame), 
                new TtBasedPseudoReportCategory(PseudoCategories.PcsCirclingGame),
                new TtBasedPseudoReportCategory(PseudoCategories.PcsBalloonPop),
                new TtBasedPseudoReportCategory(PseudoCategories.PcsForwardsBack),
                new TtBasedPseudoReportCategory(PseudoCategories.PcsUpAndDown),
            };
        }
    }
}
