/*
 * Downloads completed workouts for a date range and turns them into one XML tree. The constructor
 * works out how many days the range spans and picks the therapist or admin service from the shared
 * panel type. GetWorkoutsAsXElement fetches workouts one day at a time through that service, then
 * converts each one into a workout element holding its finished tasks with their parameters and
 * statistics. Progress counters raise change notifications as each day and workout completes, and
 * Cancel sets a token that both loops check after each item.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Threading.Tasks;
using System.Threading;
using GalaSoft.MvvmLight;

using Evvanor.VR.Shared;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Contracts.AppAdmin;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using System.Collections.ObjectModel;
using Evvanor.Common.Utility;

namespace Evvanor.VR.ViewModel.Helpers
{
    public class ExportDataHelper : ObservableObject
    {
        private DateTime _startDate;
        private DateTime _endDate;

        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Rounded number of days between start and end; the download loop runs from day 0 to this
        /// value inclusive.
        /// </summary>
        private int _daysCount;

        private int _workoutsCount = 0;

        private IDialogService dialogService;

        private ITherapistService therapistService;
        private IAdminService adminService;

        public ExportDataHelper(DateTime startDate, DateTime endDate)
        {
            _startDate = startDate;
            _endDate = endDate;

            _cancellationTokenSource = new CancellationTokenSource();

            NumberOfDaysDownloaded = 0;
            NumberOfWorkoutsProcessed = 0;

            // Example: an end exactly two days after the start gives 2.0, so _daysCount is 2 and
            // three daily requests are made; 1.6 days also rounds to 2. An end before the start
            // gives a negative count and no requests.
            _daysCount = (int)System.Math.Round((_endDate - _startDate).TotalDays);

            registerServices();
        }

        /// <summary>
        /// Exactly one of adminService and therapistService is set, chosen by PanelType;
        /// getWorkoutsCompletedServerCall relies on that to pick which one to call, and any other
        /// panel type makes construction fail.
        /// </summary>
        private void registerServices()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
            UserType panelType = InstanceFactory.GetInstance<ISharedService>().PanelType;
            switch (panelType)
            {
                case UserType.Admin:
                    adminService = InstanceFactory.GetInstance<IAdminService>();
                    break;
                case UserType.Therapist:
                    therapistService = InstanceFactory.GetInstance<ITherapistService>();
                    break;
                case UserType.Patient:
                case UserType.PatientAdmin:
                case UserType.TechnicalStaff:
                case UserType.HardwareTester:
                default:
                    throw new Exception("Not supported panel type");
            }
        }

        /// <summary>
        /// Progress counters: each private setter raises a change notification, and the loops below
        /// increment them one item at a time.
        /// </summary>
        private int _numberOfDaysDownloaded;
        public int NumberOfDaysDownloaded
        {
            get { return _numberOfDaysDownloaded; }
            private set
            {
                _numberOfDaysDownloaded = value;
                RaisePropertyChanged(nameof(NumberOfDaysDownloaded));
            }
        }

        private int _numberOfWorkoutsProcessed;
        public int NumberOfWorkoutsProcessed
        {
            get { return _numberOfWorkoutsProcessed; }
            private set
            {
                _numberOfWorkoutsProcessed = value;
                RaisePropertyChanged(nameof(NumberOfWorkoutsProcessed));
            }
        }

        /// <summary>
        /// Holds int.MaxValue while the days are downloading and the real count only once all of
        /// them are fetched.
        /// </summary>
        public int WorkoutsCount
        {
            get { return _workoutsCount; }
            private set
            {
                _workoutsCount = value;
                RaisePropertyChanged(nameof(WorkoutsCount));
            }
        }

        public bool WasCanceled { get; private set; }

        public async Task<XElement> GetWorkoutsAsXElement()
        {
            WorkoutsCount = int.MaxValue;
            // A cancelled download does not end the method: the partial list still goes to
            // processWorkoutsIntoXElement, whose loop stops after its first workout because the
            // token is already cancelled.
            List<WorkoutExportData> workouts = await getWorkoutsDayByDay(_cancellationTokenSource.Token);
            WorkoutsCount = workouts.Count;
            return await processWorkoutsIntoXElement(workouts, _cancellationTokenSource.Token);
        }

        public void Cancel()
        {
            // Only signals the token; a server call already in progress runs to completion, and
            // the loops stop at their next check.
            _cancellationTokenSource?.Cancel();
            WasCanceled = true;
        }

        private async Task<List<WorkoutExportData>> getWorkoutsDayByDay(CancellationToken cancellationToken)
        {
            List<WorkoutExportData> workouts = new List<WorkoutExportData>();
            for (int day = 0; day <= _daysCount; day++)
            {
                DateTime startDate = _startDate.AddDays(day);
                workouts.AddRange(await getWorkoutsCompletedServerCall(startDate));
                // The check comes after the day's results are added, so a cancelled run keeps that
                // day's workouts but does not count the day in NumberOfDaysDownloaded.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                NumberOfDaysDownloaded = NumberOfDaysDownloaded + 1;
            }

            return workouts;
        }

        private async Task<ObservableCollection<WorkoutExportData>> getWorkoutsCompletedServerCall(DateTime startDate)
        {
            if (therapistService != null)
            {
                return await therapistService.GetWorkoutsCompleted(startDate, getDateTimeWithAlmostOneDayAhead(startDate));
            }

            if(adminService != null)
            {
                return await adminService.GetWorkoutsCompleted(startDate, getDateTimeWithAlmostOneDayAhead(startDate));
            }

            throw new InvalidOperationException();
        }

        private async Task<XElement> processWorkoutsIntoXElement(List<WorkoutExportData> workouts, CancellationToken cancellationToken)
        {
            // Caches patient details by PatientID so each patient is fetched at most once; with
            // the admin service no lookup is made and null is cached, so those workouts get no
            // name attributes.
            Dictionary<string, PatientLight> patients = new Dictionary<string, PatientLight>();
            // The result has the shape data, containing OfflineServer, containing one workout
            // element per processed workout.
            XElement topNode = new XElement("data");
            XElement xResults = new XElement("OfflineServer");
            topNode.Add(xResults);

            foreach (WorkoutExportData workout in workouts)
            {
                string patientId = workout.PatientID;
                PatientLight patientLight = null;
                if (patients.ContainsKey(patientId))
                {
                    patientLight = patients[patientId];
                }
                else
                {
                    patientLight = therapistService != null ? await therapistService.GetPatientLight(patientId) : null;
                    patients.Add(patientId, patientLight);
                }
                XElement xWorkout = await getXWorkout(workout, patientLight);
                xResults.Add(xWorkout);
                // As in the download loop, the current workout is already added when cancellation
                // is detected, but NumberOfWorkoutsProcessed is not incremented for it.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                NumberOfWorkoutsProcessed = NumberOfWorkoutsProcessed + 1;
            }

            return topNode;
        }

        private async Task<XElement> getXWorkout(WorkoutExportData workout, PatientLight patient)
        {
            // Report building and XML construction run on a thread-pool task, so the caller's
            // context is not held while a workout is converted.
            return await Task.Run(() =>
                        {
                            WorkoutReport report = new WorkoutReport(workout.Workout);

                            // Format "u" writes year-month-day hour:minute:second followed by Z,
                            // without first converting the value to UTC.
                            XElement xWorkout = new XElement("workout", new XAttribute("timeFinished", report.WorkoutTimeTo.ToString("u")), new XAttribute("patientId", workout.PatientID));

                            if (patient != null)
                            {
                                // Missing names and external ids become empty attributes rather
                                // than being left out, so a workout with known patient data always
                                // carries all four.
                                xWorkout.SetAttributeValue("firstName", patient.FirstName ?? "");
                                xWorkout.SetAttributeValue("lastName", patient.LastName ?? "");
                                xWorkout.SetAttributeValue("extId", patient.ExtId ?? string.Empty);
                                xWorkout.SetAttributeValue("extId2", patient.ExtId2 ?? string.Empty);
                            }

                            foreach (TherapeuticTaskResults therapeuticTaskResult in report.TherapeuticTasks)
                            {
                                // Incomplete tasks and hardware-test or demo tasks are left out of
                                // the export.
                                if (
                                    (!therapeuticTaskResult.IsIncomplete) &&
                                    (therapeuticTaskResult.TherapeuticTask.TaskType != TherapeuticTaskTypes.HardwareTest) &&
                                    (therapeuticTaskResult.TherapeuticTask.TaskType != TherapeuticTaskTypes.Demo))

                                {
                                    XElement xTask = new XElement("task");
                                    xTask.Add(new XAttribute("timeFinished", therapeuticTaskResult.TimeTo.ToString("u")));
                                    // Display texts come from dialogService.GetText with keys
                                    // built from the device, task id, task type and, for
                                    // statistics, the category number; the raw ids are written
                                    // alongside in the deviceId, id, controlModeId and categoryId
                                    // attributes.
                                    xTask.Add(new XAttribute("device", dialogService.GetText($"nameDevice_{therapeuticTaskResult.Device.ToString()}")));
                                    xTask.Add(new XAttribute("deviceId", therapeuticTaskResult.Device.ToString()));
                                    xTask.Add(new XAttribute("name", dialogService.GetText($"therapeuticTask{therapeuticTaskResult.TherapeuticTask.Id}Name")));
                                    xTask.Add(new XAttribute("id", therapeuticTaskResult.TherapeuticTask.Id));
                                    xTask.Add(new XAttribute("type", dialogService.GetText($"{therapeuticTaskResult.TherapeuticTask.TaskType}")));
                                    xTask.Add(new XAttribute("controlMode", $"{getRelativePath(therapeuticTaskResult.TherapeuticTask.ControlMode.LogoPath)}"));
                                    xTask.Add(new XAttribute("controlModeId", therapeuticTaskResult.TherapeuticTask.ControlMode.Id));
                                    xTask.Add(new XAttribute("controlModeDesc", $"{therapeuticTaskResult.TherapeuticTask.ControlMode.Description}"));

                                    XElement xParameters = new XElement("parameters");
                                    foreach (var param in therapeuticTaskResult.TherapeuticTask.Parameters)
                                    {
                                        XElement xParameter = param.Serialize();
                                        xParameter.Add(new XAttribute("name", dialogService.GetText(param.NameId)));
                                        xParameters.Add(xParameter);
                                    }
                                    xTask.Add(xParameters);

                                    XElement xStatistics = new XElement("statistics");
                                    foreach (var statistic in therapeuticTaskResult.Statistics)
                                    {
                                        XElement xStatistic = new XElement("statistic",
                                                statistic.RepresentativeValue,
                                                new XAttribute("categoryId",statistic.StatisticCategory),
                                                new XAttribute("typeId", statistic.StatisticType),
                                                new XAttribute("name", statistic.Name),
                                                new XAttribute("category", dialogService.GetText($"therapeuticTaskCategory{(int)statistic.StatisticCategory}Name")),
                                                new XAttribute("unit", statistic.Unit),
                                                new XAttribute("calculationMethod",statistic.CalculationMethod.ToString()));

                                        string relativePath = getRelativePath(statistic.LogoPath);
                                        // When the logo path ends in empty.png, the statistic gets
                                        // a typeName from its category and type instead of a
                                        // typeLogo. An empty relative path does not end in
                                        // empty.png, so it is written as an empty typeLogo.
                                        if (relativePath.EndsWith("empty.png"))
                                        {
                                            string statisticName = WebServicesClient.Server.StatisticTypeResults.GetName(statistic.StatisticCategory, statistic.StatisticType);
                                            xStatistic.Add(new XAttribute("typeName", statisticName));
                                        }
                                        else
                                        {
                                            xStatistic.Add(new XAttribute("typeLogo", relativePath));
                                        }
                                        xStatistics.Add(xStatistic);
                                    }
                                    xTask.Add(xStatistics);

                                    xWorkout.Add(xTask);
                                }
                            }

                            return xWorkout;
                        });
        }

        /// <summary>
        /// Returns the tail of a path from \Img\ onward, so C:\App\Img\a.png gives \Img\a.png.
        /// Without that segment IndexOf returns -1 and Substring throws, and a null path also
        /// throws; both cases are caught and give an empty string.
        /// </summary>
        private string getRelativePath(string fullPath)
        {
            try
            {
                int startIndex = fullPath.IndexOf("\\Img\\");
                return fullPath.Substring(startIndex);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Adds one day and subtracts a single tick, so a midnight base yields 23:59:59.9999999 of
        /// the same day. Built from ticks alone, the result has DateTimeKind.Unspecified whatever
        /// the kind of baseDate.
        /// </summary>
        private DateTime getDateTimeWithAlmostOneDayAhead(DateTime baseDate)
        {
            return new DateTime(baseDate.AddDays(1).Ticks - 1);
        }
    }
}
