/*
 * Builds one patient's report from a list of report categories. The constructor keeps the
 * categories that may be reported, and it extracts game-duration points and one point per workout,
 * once. Update then takes a date range and computes the total game time and the workout count from
 * those cached points. It also builds the per-category entries bounded to that range. A model made
 * by the public constructor has zero totals and no report categories until Update is called.
 */
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.Models
{
    public class ReportPatientModel : IReportPatientModel
    {
        #region Variables

        /// <summary>
        /// These hold the full date and time, but the DateFrom and DateTo getters return only the
        /// date, so every range filter compares whole days.
        /// </summary>
        private DateTime _dateFrom;
        private DateTime _dateTo;

        private List<IReportPatientCategory> _reportPatientCategories;

        private List<IReportCategory> _categories;
        private List<DataPointEx> _durationInfos;
        private List<DataPointEx> _workoutInfos;

        #endregion


        #region Properties

        public string PatientID { get; private set; }
        public int NumberOfWorkouts { get; private set; }
        public TimeSpan GamesTotalDuration { get; private set; }
                                

        protected List<IReportCategory> Categories
        {
            // The lazy creation means this never returns null, even on an instance built by the
            // protected constructor.
            get => _categories ?? (_categories = new List<IReportCategory>());
            private set => _categories = value;
        }
        protected List<DataPointEx> DurationInfos
        {
            get => _durationInfos ?? (_durationInfos = new List<DataPointEx>());
            private set => _durationInfos = value;
        }
        protected List<DataPointEx> WorkoutInfos
        {
            get => _workoutInfos ?? (_workoutInfos = new List<DataPointEx>());
            private set => _workoutInfos = value;
        }

        public DateTime DateFrom
        {
            get => _dateFrom.Date;
            private set => _dateFrom = value;
        }
        public DateTime DateTo
        {
            get => _dateTo.Date;
            private set => _dateTo = value;
        }

        public List<IReportPatientCategory> ReportPatientCategories
        {
            get => _reportPatientCategories ?? (_reportPatientCategories = new List<IReportPatientCategory>());
            private set => _reportPatientCategories = value;
        }

        #endregion


        #region Ctors

        /// <summary>
        /// Leaves every list unset; the lazy getters hand out empty lists instead.
        /// </summary>
        protected ReportPatientModel() { }
        /// <summary>
        /// currently used constructor.
        /// dates are not bound to period here.
        /// </summary>
        /// <param name="patientID"></param>
        /// <param name="allCategories"></param>
        public ReportPatientModel(string patientID, List<IReportCategory> allCategories)
        {
            // Categories, duration points and workout points are worked out only here; each Update
            // just filters these cached lists by date.
            PatientID = patientID;            
            Categories = GetCategoriesToReport(allCategories);
            DurationInfos = GetDurationPoints(allCategories);
            WorkoutInfos = GetWorkoutPoints(allCategories);
        }

        #endregion


        #region Methodes

        public static ReportPatientModel Fake()
        {
            // Every fake category is wrapped as a report entry without the CategoryCanBeReport
            // filter, and Update is never called, so both totals stay at their defaults.
            var cats = new List<IReportCategory>(ReportCategory.GetFakeCategories());

            var rpcs = cats.Select(c => (IReportPatientCategory)new ReportPatientCategory(c)).ToList();

            var ret = new ReportPatientModel("ll4324", cats)
            {
                DateFrom = DateTime.Now,
                DateTo = DateTime.Now.AddMonths(-3),
                ReportPatientCategories = rpcs,
            };

            return ret;
        }

        public static bool CategoryCanBeReport(IReportCategory category)
        {
            // Games data is left out here because it feeds GamesTotalDuration through
            // GetDurationPoints instead.
            List<StatisticCategories> invalidCategories = new List<StatisticCategories> { StatisticCategories.Games, StatisticCategories.TrainingBasic };


            if (invalidCategories.Contains(category.Type))
                return false;

            // Past the type check, only categories of the Manual genre qualify.
            if (category.Genre != ReportCategoryGenre.Manual)
                return false;


            return true;
        }

        #endregion

        #region Helper Methodes

        #region Categories

        public void Update(DateTime dateFrom, DateTime dateTo)
        {
            // This compares full date-times while the filters compare dates, so 10:00 to 09:00 on
            // the same day throws even though both map to one day.
            if (dateFrom > dateTo)
                throw new ArgumentException("dateFrom cannot be greater than dateTo");

            // The dates must be set first, because the three calls below all read DateFrom and
            // DateTo.
            DateFrom = dateFrom;
            DateTo = dateTo;

            GamesTotalDuration = CalculateDuration();
            NumberOfWorkouts = CalculateNumberOfWorkouts();

            UpdateReportPatientCategories();
        }
        private List<IReportCategory> GetCategoriesToReport(List<IReportCategory> categories)
        {
            var ret = new List<IReportCategory>();

            for (int i = 0; i < categories.Count; i++)
            {
                if (CategoryCanBeReport(categories[i]))
                {
                    ret.Add(categories[i]);
                }
            }

            return ret;
        }

        private List<DataPointEx> GetDurationPoints(List<IReportCategory> categories)
        {
            var ret = new List<DataPointEx>();

            // Only the first Games category is used; with none, the empty list makes
            // GamesTotalDuration zero.
            IReportCategory gameCategory = categories.FirstOrDefault(c => c.Type == StatisticCategories.Games);
            if (gameCategory == null)
                return ret;

            // Points whose Duration is zero or negative are dropped.
            return gameCategory.StatisticTypes.SelectMany(s => s.GetAllScoreComponents()).Where(d => d.Duration > 0).ToList();
        }
        private List<DataPointEx> GetWorkoutPoints(List<IReportCategory> categories)
        {
            // This draws on all categories, including ones CategoryCanBeReport rejects.
            var tmp1 = categories.SelectMany(c => c.StatisticTypes).SelectMany(s => s.GetAllScoreComponents()).ToList();

            //Keep only points that belong to a workout
            var tmp2 = new List<DataPointEx>();
            // After this filter, grouping by workoutId keeps the first point of each workout, so a
            // workout with several points counts once; the attribute must convert to long or the
            // grouping throws.
            for (int i = 0; i < tmp1.Count; i++)
            {
                if (tmp1[i].XAdditionalInfo.Attribute("workoutId") != null)
                    tmp2.Add(tmp1[i]);
            }

            //Remove duplicates
            return tmp2.GroupBy(w => (long)w.XAdditionalInfo.Attribute("workoutId")).Select(g => g.First()).ToList();
        }

        private void UpdateReportPatientCategories()
        {
            // A fresh list replaces the old one, so entries from an earlier period never carry
            // over.
            ReportPatientCategories = new List<IReportPatientCategory>();

            for (int i = 0; i < Categories.Count; i++)
            {
                // Each category is copied and bounded to the period; a category with no result
                // inside it gets no entry.
                var category = Categories[i].BoundCopyToPeriod(DateFrom, DateTo);

                if (category.IsAnyResultExists)
                    ReportPatientCategories.Add(new ReportPatientCategory(category));
            }
        }


        #endregion

        #region Totals

        private TimeSpan CalculateDuration()
        {
            var lst = DurationInfos.Where(p => p.X.Date >= DateFrom && p.X.Date <= DateTo).ToList();
            // Duration is summed as seconds: for example, points of 90 and 45 give 135, which
            // becomes 00:02:15.
            int duration = lst.Sum(d => d.Duration);

            return new TimeSpan(0, 0, duration);
        }
        private int CalculateNumberOfWorkouts()
        {
            // Both range ends are inclusive, and this counts distinct workouts because the points
            // were made unique by workoutId in the constructor.
            return WorkoutInfos.Where(w => w.X.Date >= DateFrom && w.X.Date <= DateTo).ToList().Count;
        }

        #endregion

        #endregion
    }
}
