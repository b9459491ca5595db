/*
 * Static helpers that turn stored or server data into objects for the therapist side. They cover
 * anonymous patient display entries, lookup of a workout's patient panel instance, calendar days
 * of workouts and notes, report and research categories built from compressed data, results from a
 * weekly configuration, therapeutic task catalogues filtered by device and permissions, and
 * scheduled workouts from a training plan. The class keeps no state of its own, so the methods can
 * be called in any order. They read only their arguments, a few static objects, the build flag
 * and, for scheduling, the current local time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;

using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;

using PatientLight = Evvanor.VR.WebServicesClient.Server.PatientLight;

namespace Evvanor.VR.Business.AppTherapist
{
    public static class TherapistServiceStaticHelpers
    {

        public static WebServicesClient.Server.PatientLight CreateAnonymousPatient(string patientID, IDialogService dialogService)
        {
            // The ID is split on '#': the first part is resolved through dialogService.GetText and
            // the second part is appended after a space, so "X#12" becomes GetText("X") + " 12".
            // An ID without '#' throws IndexOutOfRangeException, while the full ID is kept
            // unchanged as ID.
            return new WebServicesClient.Server.PatientLight
            {
                FirstName = dialogService.GetText(patientID.Split('#')[0]) + " " + patientID.Split('#')[1],
                LastName = string.Empty,
                ID = patientID
            };
        }

        public static PatientPanelInstance GetPatientPanelInstance(
            Workout workout, Therapist therapist)
        {
            // ==> Case 1 - The workout has the same patient panel instance id as the one of HomeInstance
            if (workout.PatientPanelInstanceId == PatientPanelInstance.HomeInstance.GlobalId)
            {
                // The three static instances are checked first, so workouts pointing at them
                // resolve without touching the therapist's subscription.
                return PatientPanelInstance.HomeInstance;
            }
            // ==> Case 2 - The workout has the same patient panel instance id as the one of UnspecifiedOnlineInstance
            if (workout.PatientPanelInstanceId == PatientPanelInstance.UnspecifiedOnlineInstance.GlobalId)
            {
                return PatientPanelInstance.UnspecifiedOnlineInstance;
            }

            // ==> Case 3 - The workout has the same patient panel instance id as the one of UnspecifiedOfflineInstance
            if (workout.PatientPanelInstanceId == PatientPanelInstance.UnspecifiedOfflineInstance.GlobalId)
            {
                return PatientPanelInstance.UnspecifiedOfflineInstance;
            }

            // Any other ID is looked up in the therapist's superior's subscription, which must be
            // non-null here; an unmatched ID yields null.
            return therapist.Superior.Subscription.PatientPanelInstances.FirstOrDefault(e =>
                e.GlobalId == workout.PatientPanelInstanceId);
        }

        #region Public methods

        public static ObservableCollection<WorkoutDay> CrateWorkoutDays(
            ObservableCollection<Workout> workouts, DateTime dtFrom, DateTime dtTo, ObservableCollection<Note> notes)
        {
            // One WorkoutDay is made for each day from dtFrom inclusive to dtTo exclusive, so a
            // span of three days gives three entries and dtFrom >= dtTo gives an empty collection.
            var calendarWorkoutsDays = new ObservableCollection<WorkoutDay>();

            // ReSharper disable once ConvertToStatement
            for (var date = dtFrom; date < dtTo; date = date.AddDays(1))
            {
                // Notes are matched when DaysAssignedTo contains exactly this DateTime, so a
                // dtFrom with a time of day only matches notes stored with that same time.
                var workoutsDay = new WorkoutDay
                {
                    Date = date,
                    Notes = new ObservableCollection<Note>(notes.Where(y => y.DaysAssignedTo.Contains(date)).ToList()),
                    Workouts = new ObservableCollection<Workout>()
                };
                // TimePlanned is compared in ticks against the half-open window [date, date + 1
                // day), so a workout exactly at the next day's start belongs to the next entry
                // only.
                var workoutsFiltered = workouts.Where(w => w.TimePlanned >= date.Ticks && w.TimePlanned < date.AddDays(1).Ticks).ToList();
                foreach (var workout in workoutsFiltered)
                {
                    workoutsDay.Workouts.Add(workout);
                }
                calendarWorkoutsDays.Add(workoutsDay);
            }

            return calendarWorkoutsDays;
        }

        public static ObservableCollection<ReportCategory> CreateCompleteReportCategoriesList(
            ObservableCollection<byte[]> workoutReportsCompressed, ObservableCollection<Note> notesToInclude)
        {
            var completeReportCategories = ReportCategory.CreateReportCategories(workoutReportsCompressed, notesToInclude);

            // Each category type missing from the built list is appended with a count of 0 and no
            // data, so the result holds every type, with the created ones after the filled ones.
            foreach (var categoryType in ReportCategory.GetAllCategoriesTypes())
            {
                if (!completeReportCategories.Any(e => e.Type == categoryType))
                {
                    completeReportCategories.Add(new ReportCategory(categoryType, 0, null));
                }
            }
            return completeReportCategories;
        }

        public static ObservableCollection<ResearchReportCategory> CreateResearchReportCategories(ObservableCollection<ResearchWorkoutSummary> workoutSummaries)
        {
            var researchReportCategories = new ObservableCollection<ResearchReportCategory>();

            // ReSharper disable once ConvertToStatement
            foreach (var workoutSummary in workoutSummaries.Where(e => e.xResultsSummary != null))
            {
                // Summaries are stored zipped; one that unzips to null or empty text is skipped
                // rather than parsed.
                var xml = CompressionUtility.UnzipToString(workoutSummary.xResultsSummary);
                if (string.IsNullOrEmpty(xml))
                {
                    continue;
                }
                var document = XElement.Parse(xml);
                // The root must carry a workoutId attribute, because casting a missing XAttribute
                // to long throws.
                var workoutId = (long)document.Attribute("workoutId");
                foreach (var categorySummary in document.Elements())
                {
                    // Each child is named "CAT_<number>", so "CAT_12" gives category 12; a
                    // non-numeric suffix or one outside the Int16 range throws.
                    int categoryId = Convert.ToInt16(categorySummary.Name.LocalName.Replace("CAT_", ""));
                    var subCategoryId = 0;
                    // subCatId is optional and defaults to 0 when absent.
                    var xSubCatId = categorySummary.Attribute("subCatId");
                    if (xSubCatId != null)
                    {
                        subCategoryId = (int)xSubCatId;
                    }
                    // Results are grouped by the (category, subcategory) pair; the bucket is
                    // created the first time a pair appears, so the list keeps first-seen order.
                    var researchCategoryReports = researchReportCategories.FirstOrDefault(e => e.CategoryId == categoryId && e.SubCategoryId == subCategoryId);
                    if (researchCategoryReports == null)
                    {
                        researchCategoryReports = new ResearchReportCategory(categoryId, subCategoryId);
                        researchReportCategories.Add(researchCategoryReports);
                    }
                    researchCategoryReports.AddResults(categorySummary, workoutSummary.GroupId, workoutSummary.PatientId, workoutSummary.ExecutionIndex, workoutId);
                }
            }
            return researchReportCategories;
        }

        public static ObservableCollection<Result> GetResultsFromConfig(string patientID, WeeklyConfigResult config, DateTime dtFrom, DateTime dtTo)
        {
            var results = new ObservableCollection<Result>();

            // One Result is created per score component: its XData string becomes the label, null
            // turning into "", and the workoutId comes from the XAdditionalInfo attribute.
            foreach (DataPointEx item in config.ScoreComponents)
            {
                var result = new Result(config, item.X, item.Y, (string)item.XData ?? "", (long)item.XAdditionalInfo.Attribute("workoutId"));
                results.Add(result);
            }

            return results;
        }

        public static Dictionary<int, List<int>> GetTherapeuticTaskCategories(WorkoutSegment segment, Device device,
            List<Module> allowedModules, ICollection<TherapeuticTaskTypes> allowedTaskTypes, XDocument xTherapeuticTasksDatabase)
        {
            if (device == null)
            {
                // The device ID selects the hardware entries below, so a null device is rejected
                // up front.
                throw new EvvanorException("Device is null");
            }

            var dic = new Dictionary<int, List<int>>();

            var dbElement = xTherapeuticTasksDatabase.Element("TherapeuticTasks");

            var idList = new List<int>();

            // Task IDs of all allowed modules are pooled, and an empty pool later means no module
            // filter at all.
            if (allowedModules != null && allowedModules.Count != 0)
            {
                foreach (var module in allowedModules)
                {
                    idList.AddRange(module.TherapeuticTasksIds);
                }
            }


            // A task is kept only if some Hardware element under its ControlModes has a child
            // element named exactly as device.Id's string form.
            foreach (var element in dbElement.Elements("TherapeuticTask")
                .Where(x => x.Elements("ControlModes").Descendants("Hardware").Elements(device.Id.ToString()).Any()))
            {
                // Only the first Category element of a task is used as its key in the result.
                var categoryId = Convert.ToInt32(element.Element("Categories").Element("Category").Attribute("id").Value);
                var taskId = Convert.ToInt32(element.Attribute("id").Value);
                var tt = element.Attribute("type").Value.ParseEnum<TherapeuticTaskTypes>();

                // ignore if not among allowed modules
                if (idList.Count != 0)
                {
                    if (!idList.Contains(taskId))
                    {
                        continue;
                    }
                }

                // ignore if not among allowed tasks
                if (allowedTaskTypes.Count != 0)
                {
                    if (!allowedTaskTypes.Contains(tt))
                        continue;
                }

                // Only the presence of debugOnly matters; its value is never read.
                var debugOnly = element.Attribute("debugOnly") != null;
                // A throwaway task is built for this segment only to ask whether it offers any
                // control mode, and tasks with none are dropped.
                var task = new TherapeuticTask(segment, taskId, 0, -1, -1, null);

                if (task.GetAvailableControlModes().Count == 0)
                    continue;

                if (!StaticHelpers.IsInternalBuild && debugOnly)
                    continue;

                if (!dic.ContainsKey(categoryId))
                {
                    dic.Add(Convert.ToInt32(categoryId), new List<int>());
                }
                // A task ID is added to its category only once, even if the database lists it
                // twice.
                if (!dic[categoryId].Contains(taskId))
                {
                    dic[categoryId].Add(taskId);
                }
            }
            return dic;
        }

        public static ObservableCollection<Workout> CreateWorkoutsForTrainingPlan(
            TrainingPlan trainingPlan, Guid patientPanelInstanceId, string therapistId, string adminId, DateTime startDate,
            bool monday, bool tuesday, bool wednesday, bool thursday, bool friday, bool saturday, bool sunday)
        {
            var workouts = new ObservableCollection<Workout>();

            // the master list, no matter the machine time zone, will have Monday as the first day.
            var weekList = new List<bool> { monday, tuesday, wednesday, thursday, friday, saturday, sunday};

            // Create a rotated weekList version that reflects the days that specify if
            // the therapeutic session will be scheduled.  Since the optional parameters
            // intend to refer to the day of week for the local machine time zone, the
            // rotation must occur so that it is tied to the startDate.
            var rotatedWeekList = new List<bool>();
            // DayOfWeek counts Sunday as 0, so +6 mod 7 maps Monday to 0 and Sunday to 6. For a
            // Wednesday start, 3 gives 2, so the rotated list starts with the wednesday flag and
            // ends with tuesday.
            var dayOfWeek = ((int)startDate.DayOfWeek + 6) % 7; // starting day of week
            for (int itr = 0; itr < 7; itr++) // rotate through cycle of 7 days 
            {
                // for each day (Monday through Sunday), transcribe it to the rotated list.
                rotatedWeekList.Add(weekList[(dayOfWeek + itr) % 7]);
            }

            var hourMin = new TimeSpan(0);
            // Every workout gets the current local time of day added to its date, taken once so
            // all elements share it.
            var timeOfDayTicks = DateTime.Now.Subtract(DateTime.Today).Ticks;
            foreach (var element in trainingPlan.Elements)
            {
                // WeekIndex moves whole weeks from startDate; InWeekIndex then picks the nth
                // selected day within that rotated week.
                var stDate_wk = startDate.AddDays(element.WeekIndex * 7);

                int plusDayIndex = GetDayIndex(rotatedWeekList, element.InWeekIndex);

                var dayDate = stDate_wk.AddDays(plusDayIndex);

                var dt = dayDate.Ticks;
                dt += timeOfDayTicks;
                dt += hourMin.Ticks;

                var workout = new Workout(element.WorkoutTemplate.Serialize(),
                    dt, adminId, therapistId, patientPanelInstanceId, PreplayDurationPreset.Long);

                workouts.Add(workout);

                // Each later element gets one more tick, so the third element is 2 ticks later;
                // planned times on the same day stay distinct and keep plan order.
                hourMin = TimeSpan.FromTicks(hourMin.Ticks + 1);
            }
            return workouts;
        }

        /// <summary>
        /// Returns the offset of the (inWeekIndex + 1)th true flag. For flags F,T,F,T,… and
        /// inWeekIndex 1, the second true is at offset 3. With too few true flags the loop ends at
        /// 7, the same weekday one week on; days needs at least seven entries.
        /// </summary>
        private static int GetDayIndex(List<bool> days, int inWeekIndex)
        {
            int trueCounter = 0, itr = 0;

            for (; itr < 7; itr++)
            {
                if (days[itr])
                {
                    trueCounter++;
                }
                if (trueCounter == inWeekIndex + 1)
                    return itr;
            }

            return itr;
        }

        public static ObservableCollection<WorkoutTemplate> GetGlobalWorkoutTemplates()
        {
            // A new collection of the nine global templates is built on each call, with Ids 1 to 9
            // in resource order.
            var workoutTemplates = new ObservableCollection<WorkoutTemplate>(new List<WorkoutTemplate>
            {
                new WorkoutTemplate(GlobalWorkoutTemplates.workoutTemplate_global_01, null) {Id = 1},
                new WorkoutTemplate(GlobalWorkoutTemplates.workoutTemplate_global_02, null) {Id = 2},
                new WorkoutTemplate(GlobalWorkoutTemplates.workoutTemplate_global_03, null) {Id = 3},
                new WorkoutTemplate(GlobalWorkoutTemplates.workoutTemplate_global_04, null) {Id = 4},
                new WorkoutTemplate(GlobalWorkoutTemplates.workoutTemplate_global_05, null) {Id = 5},
                new WorkoutTemplate(GlobalWorkoutTemplates.workoutTemplate_global_06, null) {Id = 6},
                new WorkoutTemplate(GlobalWorkoutTemplates.workoutTemplate_global_07, null) {Id = 7},
                new WorkoutTemplate(GlobalWorkoutTemplates.workoutTemplate_global_08, null) {Id = 8},
                new WorkoutTemplate(GlobalWorkoutTemplates.workoutTemplate_global_09, null) {Id = 9}
            });
            return workoutTemplates;
        }

        #endregion
    }
}
