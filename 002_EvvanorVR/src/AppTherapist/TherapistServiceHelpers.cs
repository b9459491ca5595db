/*
 * Sets up a therapist's session and turns server data into shapes the therapist app can show.
 * LoginAndRegisterNecessaryServers checks the app version against the registered server and looks
 * up a local server. It then picks the main server and logs in there. When the main server is
 * online, it also creates the therapist on the local server and logs in there as a companion.
 * Session and admin results are registered in InstanceFactory, and the local pair is also
 * registered under the "WS" key. The other static methods have no shared state: they bucket
 * workouts and notes by day, group reports into categories, map tasks to categories, and expand a
 * training plan into dated workouts.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evvanor.Common.Server;
using Evvanor.VR.Shared;

namespace Evvanor.VR.Business.AppTherapist
{
    public static class TherapistServiceHelpers
    {
        #region Methods

        /// <summary>
        /// Logs in Therapist and determines server objects: the registered server or, for local-only users, the local server.
        /// Returns values:
        /// mainServer returns the server the therapist is logged in to
        /// companionServer returns local server, in case that mainServer is online
        /// isServerOnline / isServerOffline tell whether an online or a local server was registered
        /// </summary>
        public static async Task<(IServer, IServer, bool, bool, Therapist)> LoginAndRegisterNecessaryServers(string login, string password)
        {
            // These locals are captured by the local functions below, which fill them in. The
            // tuple returned therefore depends on those functions having run in order.
            IServer companionServer = null;
            var loggedInTherapist = (Therapist)null;
            bool isServerOnline = false, isServerOffline = false;

            // Both the server type and the server must already be registered in InstanceFactory
            // before login is attempted.
            var registeredServerType = InstanceFactory.GetInstance<ServerTypes>();
            var registeredServer = InstanceFactory.GetInstance<IServer>();
            // The version is checked before any login, and any exception it throws ends the whole
            // login.
            await CheckAppVersion(registeredServer);

            // The local server is looked up before the main server is chosen, because
            // CreateMainServer needs it for local-only users.
            var localServer = await GetLocalServer(registeredServerType);

            (IServer mainServer, ServerTypes mainServerType) = CreateMainServer();

            // This must run first because it sets loggedInTherapist, which the local step copies
            // to the local server.
            await loginToMainServer();
            await createOrUpdateLocalTherapistAndLogin();

            // For an online registered server with a working local server, the result is
            // (registered, local, true, true, therapist). For a local-only user on an online
            // registered server, it is (local, null, false, true, therapist). If the local step
            // fails, it is (registered, null, true, false, therapist).
            return (mainServer, companionServer, isServerOnline, isServerOffline, loggedInTherapist);

            Tuple<IServer, ServerTypes> CreateMainServer()
            {
                // A local-only user is redirected to the local server unless the registered server
                // is already local. If no local server was found, login fails with
                // EndpointNotFoundException.
                if (User.IsUserLocalOnly(login) && !IsServerLocal(registeredServerType))
                {
                    if (localServer == null)
                    {
                        throw new EndpointNotFoundException();
                    }
                    return new Tuple<IServer, ServerTypes>(localServer, ServerTypes.Local);
                }
                return new Tuple<IServer, ServerTypes>(registeredServer, registeredServerType);
            }

            // The session and admin are registered without a key as the defaults. When the main
            // server is local, they are also registered under "WS".
            async Task loginToMainServer()
            {
                (var therapist, var localSessionInfo, var localAdmin) = await LoginTherapist(mainServer, login, password).ConfigureAwait(true);
                loggedInTherapist = therapist;
                InstanceFactory.RegisterInstance(localSessionInfo);
                InstanceFactory.RegisterInstance(localAdmin);

                // For a server type that is neither local nor online, both flags stay false.
                if (IsServerLocal(mainServerType))
                {
                    RegisterMainServerForOffline(mainServer, localSessionInfo, localAdmin);
                }
                // For online server: logged in just to Online server
                else if (IsServerOnline(mainServerType))
                {
                    isServerOnline = true;
                }
            }

            async Task createOrUpdateLocalTherapistAndLogin()
            {
                // The companion login is only attempted for an online main server when a local
                // server was found.
                if (localServer != null && IsServerOnline(mainServerType))
                {
                    try
                    {
                        // Login also to local server if possible
                        // Check protocol version compatibility with the local server
                        await CheckAppVersion(localServer);
                        // The therapist record is pushed to the local server with a hash built
                        // from the therapist's ID in both arguments. The following login still
                        // uses the login and password that were entered.
                        await localServer.CreateOrUpdateLocalTherapistAsync(loggedInTherapist, PasswordManager.CreateHash(loggedInTherapist.ID, loggedInTherapist.ID));

                        (_, var localWinSessionInfo, var localWinAdmin) = await LoginTherapist(localServer, login, password).ConfigureAwait(true);

                        companionServer = localServer;
                        RegisterMainServerForOffline(companionServer, localWinSessionInfo, localWinAdmin);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Registers the local server, session and admin under the "WS" key and marks that a
            // local server is available. It is used both for a local main server and for the
            // companion.
            void RegisterMainServerForOffline(IServer windowsService, SessionInfo localSessionInfo, Admin localAdmin)
            {
                isServerOffline = true;
                InstanceFactory.RegisterInstance(windowsService, "WS");
                InstanceFactory.RegisterInstance(localSessionInfo, "WS");
                InstanceFactory.RegisterInstance(localAdmin, "WS");
            }
        }

        /// <summary>
        /// The result XElement is not inspected here. It is passed as is to the shared service's
        /// AnnounceVersionCheckResult.
        /// </summary>
        public static async Task CheckAppVersion(IServer checkedServer)
        {
            ISharedService svc = InstanceFactory.GetInstance<Evvanor.VR.Contracts.ISharedService>();
            XElement checkResult = await checkedServer.CheckAppVersionExAsync(StaticHelpers.ConvertTagToVersion("2025.1"), VRConsts.ProtocolVersion, UserType.Therapist.ToString(), "2025.1");
            await svc.AnnounceVersionCheckResult(checkResult);
        }

        public static async Task<IServer> GetLocalServer(ServerTypes registeredServerType)
        {
            ISharedService sharedService = InstanceFactory.GetInstance<ISharedService>();

            IServer localServer;
            // The TR server types look for the local server on localhost. Every other type looks
            // for the Windows service server.
            if (registeredServerType == ServerTypes.OnlineTR || registeredServerType == ServerTypes.LocalTR)
            {
                localServer = await sharedService.GetLocalhostLocalServer(15);
            }
            else
            {
                localServer = await sharedService.GetWindowsServiceServer(15, false);
            }
            return localServer;
        }

        /// <summary>
        /// LocalTR counts as local just like Local. Any other ServerTypes value is neither local
        /// nor online.
        /// </summary>
        public static bool IsServerLocal(ServerTypes serverType)
        {
            return serverType == ServerTypes.Local || serverType == ServerTypes.LocalTR;
        }

        public static bool IsServerOnline(ServerTypes serverType)
        {
            return serverType == ServerTypes.Online || serverType == ServerTypes.OnlineTR;
        }

        public static PatientLight CreateAnonymousPatient(string patientID, IDialogService dialogService)
        {
            var result = new PatientLight();
            // patientID must contain '#'. The text between the first and the next '#' is appended,
            // so "x#17" gives the "anonym" text followed by " 17". Without a '#', index 1 is out
            // of range and the call throws.
            result.FirstName = dialogService.GetText("anonym") + " " + patientID.Split(new[] { '#' })[1];
            result.LastName = String.Empty;
            result.ID = patientID;
            return result;
        }

        public static PatientPanelInstance GetPatientPanelInstance(Workout workout, Therapist therapist)
        {
            // The three built-in instances are matched by GlobalId first. Any other id is looked
            // up in the superior's subscription, and the result is null when nothing matches.
            if (workout.PatientPanelInstanceId == PatientPanelInstance.HomeInstance.GlobalId)
            {
                return PatientPanelInstance.HomeInstance;
            }
            else if (workout.PatientPanelInstanceId == PatientPanelInstance.UnspecifiedOnlineInstance.GlobalId)
            {
                return PatientPanelInstance.UnspecifiedOnlineInstance;
            }
            else if (workout.PatientPanelInstanceId == PatientPanelInstance.UnspecifiedOfflineInstance.GlobalId)
            {
                return PatientPanelInstance.UnspecifiedOfflineInstance;
            }

            return therapist.Superior.Subscription.PatientPanelInstances.FirstOrDefault(e => e.GlobalId == workout.PatientPanelInstanceId);
        }

        public static ObservableCollection<WorkoutDay> CreateWorkoutDays(ObservableCollection<Workout> workouts, DateTime dtFrom, DateTime dtTo, ObservableCollection<Note> notes)
        {
            var result = new ObservableCollection<WorkoutDay>();
            // create Item for each day between "from" and "to"
            for (var date = dtFrom.Date; date <= dtTo.Date; date = date.AddDays(1))
            {
                // A note is attached only when DaysAssignedTo contains this exact midnight value.
                var day = new WorkoutDay { Date = date, Notes = new ObservableCollection<Note>(notes.Where(y => y.DaysAssignedTo.Contains(date)).ToList()), Workouts = new ObservableCollection<Workout>() };
                // add their associated workouts
                foreach (var workout in workouts.Where(w => (w.TimePlanned >= date.Ticks && w.TimePlanned < date.AddDays(1).Ticks)).ToList())
                {
                    day.Workouts.Add(workout);
                }
                result.Add(day);
            }
            return result;
        }

        /// <summary>
        /// Take the list of reports from server, merge them into various categories and return. All categories are then included in the result, even if empty (with 0 Count)
        /// </summary>
        public static ObservableCollection<ReportCategory> CreateCompleteReportCategoriesList(ObservableCollection<byte[]> workoutReportsCompressed, ObservableCollection<Note> notesToInclude)
        {
            var result = ReportCategory.CreateReportCategories(workoutReportsCompressed, notesToInclude);
            // include category for each type, even if empty
            foreach (var categoryType in ReportCategory.GetAllCategoriesTypes())
            {
                // Category types missing from the server's reports are appended with a count of 0
                // and null data, so the caller always sees every type.
                if (!result.Any(e => e.Type == categoryType))
                {
                    result.Add(new ReportCategory(categoryType, 0, null));
                }
            }
            return result;
        }

        public static ObservableCollection<ResearchReportCategory> CreateResearchReportCategories(ObservableCollection<ResearchWorkoutSummary> workoutSummaries)
        {
            var categories = new ObservableCollection<ResearchReportCategory>();
            // Summaries with no compressed results, or whose unzipped text is empty, add nothing.
            foreach (var e in workoutSummaries.Where(e => e.xResultsSummary != null))
            {
                var xml = CompressionUtility.UnzipToString(e.xResultsSummary);
                if (!string.IsNullOrEmpty(xml))
                {
                    var xWorkoutResults = XElement.Parse(xml);

                    // A missing workoutId attribute makes this explicit cast throw.
                    long workoutId = (long)xWorkoutResults.Attribute("workoutId");

                    foreach (var xCategory in xWorkoutResults.Elements())
                    {
                        // the xml element name is something like CAT_x where x is the id of the desired category
                        int categoryId = Convert.ToInt16(xCategory.Name.LocalName.Replace("CAT_", ""));
                        // sub-category id follows the categoryId: we need both
                        int subCategoryId = 0;
                        var subAtt = xCategory.Attribute("subCatId");
                        if (subAtt != null) subCategoryId = (int)subAtt;
                        // Categories are keyed by the pair of category id and sub-category id.
                        // Results from many workouts accumulate in the same object, in order of
                        // first appearance.
                        var category = categories.FirstOrDefault(cat => cat.CategoryId == categoryId && cat.SubCategoryId == subCategoryId);
                        // if the category wasn't yet added, add it now        
                        if (category == null)
                        {
                            category = new ResearchReportCategory(categoryId, subCategoryId);
                            categories.Add(category);
                        }
                        category.AddResults(xCategory, e.GroupId, e.PatientId, e.ExecutionIndex, workoutId);
                    }
                }
            }
            return categories;
        }

        public static ObservableCollection<Result> GetResultsFromConfig(string patientID, WeeklyConfigResult config, DateTime dtFrom, DateTime dtTo)
        {
            var results = new ObservableCollection<Result>();
            foreach (var item in config.ScoreComponents)
            {
                // A null XData becomes an empty string. XAdditionalInfo must carry a workoutId
                // attribute.
                var result = new Result(config, item.X, item.Y, (string)item.XData ?? "", (long)item.XAdditionalInfo.Attribute("workoutId"));
                results.Add(result);
            }
            return results;
        }

        public static Dictionary<int, List<int>> GetTherapeuticTaskCategories(WorkoutSegment segment, Device device, List<Module> allowedModules, ICollection<TherapeuticTaskTypes> allowedTaskTypes)
        {
            if (device == null)
            {
                throw new EvvanorException("Device is null");
            }
            // Note: Available categories and IDs of Tasks for trainingPlans
            var result = new Dictionary<int, List<int>>();
            var moduleIDs = new List<int>();

            // Take all module IDs
            if (allowedModules != null && allowedModules.Count > 0)
            {
                foreach (var module in allowedModules)
                {
                    moduleIDs.AddRange(module.TherapeuticTasksIds);
                }
            }

            // Only tasks whose ControlModes contain a Hardware child element named after the
            // device id are kept.
            var tasks = TherapeuticTasksDatabaseHelper.GetAllTherapeuticTasks().Where(x => x.Elements("ControlModes").Descendants("Hardware").Elements(device.Id.ToString()).Any());
            foreach (var task in tasks)
            {
                // Only the first Category element is used.
                var categoryId = Convert.ToInt32(task.Element("Categories").Element("Category").Attribute("id").Value);
                var taskId = Convert.ToInt32(task.Attribute("id").Value);
                var type = task.Attribute("type").Value.ParseEnum<TherapeuticTaskTypes>();

                // Check if compatible - specific task IDs and task types 
                if (moduleIDs.Count == 0 || moduleIDs.Contains(taskId))
                {
                    if (allowedTaskTypes.Count == 0 || allowedTaskTypes.Contains(type))
                    {
                        bool isDebugOnly = task.Attribute("debugOnly") != null;

                        // if task from training plan is available for any controlmode that this device offers (regarding family as well)
                        if (new TherapeuticTask(segment, taskId).GetAvailableControlModes().Count > 0)
                        {
                            // Tasks marked debugOnly are included only in internal builds.
                            if (StaticHelpers.IsInternalBuild || !isDebugOnly)
                            {
                                if (!result.ContainsKey(categoryId))
                                {
                                    result.Add(categoryId, new List<int>());
                                }
                                // Add the task-id into dictionary with the number of category
                                if (!result[categoryId].Contains(taskId))
                                {
                                    result[categoryId].Add(taskId);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        public static ObservableCollection<Workout> CreateWorkoutsForTrainingPlan(TrainingPlan trainingPlan, Guid patientPanelInstanceId, string therapistId, string adminId, DateTime startDate, bool monday, bool tuesday, bool wednesday, bool thursday, bool friday, bool saturday, bool sunday)
        {
            var workouts = new ObservableCollection<Workout>();

            // Create a list of weekdays with boolean values
            var weekDays = new List<bool>();
            // The list is indexed from Monday = 0 to Sunday = 6.
            weekDays.Add(monday);
            weekDays.Add(tuesday);
            weekDays.Add(wednesday);
            weekDays.Add(thursday);
            weekDays.Add(friday);
            weekDays.Add(saturday);
            weekDays.Add(sunday);

            var reorderedWeekDays = new List<bool>();

            // DayOfWeek has Sunday = 0, so adding 6 modulo 7 gives Monday = 0 through Sunday = 6.
            // For example, Wednesday (3) becomes 2.
            var startDayOfWeek = ((int)startDate.DayOfWeek + 6) % 7;

            // Reorder weekdays list according to the starting day
            for (int day = 0; day < 7; day++)
            {
                // The list is rotated so index 0 is the start day. Starting on Wednesday with
                // Wednesday and Friday enabled gives [true, false, true, false, false, false,
                // false].
                reorderedWeekDays.Add(weekDays[(startDayOfWeek + day) % 7]);
            }

            int minuteCounter = 0;

            // Make sure trainings are done at different hours
            long origin = DateTime.Now.Subtract(DateTime.Today).Ticks;

            foreach (var e in trainingPlan.Elements)
            {
                // WeekIndex moves the base date forward by whole weeks from startDate.
                var startWeek = startDate.AddDays(e.WeekIndex * 7);

                // With the rotated list above, InWeekIndex 1 picks the second enabled day at index
                // 2, which is startWeek plus 2 days (Friday).
                var time = startWeek.AddDays(getDayIndex(reorderedWeekDays, e.InWeekIndex)).Ticks;
                // minuteCounter is added in ticks, so each following element is one tick later
                // than the one before. This keeps planned times distinct.
                time += origin + minuteCounter;

                Workout workout = new Workout(e.WorkoutTemplate.Serialize(), time, adminId, therapistId, patientPanelInstanceId, 0);

                workouts.Add(workout);

                minuteCounter++;
            }

            return workouts;
        }

        // If inWeekIndex = 1, the first days = true
        private static int getDayIndex(List<bool> days, int inWeekIndex)
        {
            // inWeekIndex counts from 0, so 0 gives the first enabled day. If fewer days are
            // enabled, the loop runs out and 7 is returned, which is the start weekday of the
            // following week.
            int weekDayEnabled = 0;

            int day = 0;
            for (; day < 7; day++)
            {
                if (days[day])
                {
                    weekDayEnabled++;
                }
                if (weekDayEnabled == (inWeekIndex + 1))
                {
                    return day;
                }
            }
            return day;
        }

        internal static async Task<Tuple<Therapist, SessionInfo, Admin>> LoginTherapist(IServer serverForLogin, string therapistLogin, string therapistPassword)
        {
            // The session token from this login builds the SessionInfo that authorizes the admin
            // request that follows. Failures from either call propagate to the caller.
            var therapist = await serverForLogin.LoginTherapistAsync(therapistLogin, therapistPassword);
            var sessionInfo = new SessionInfo(UserType.Therapist, therapist.ID, therapist.AdminID, therapist.SessionToken, VRConsts.ProtocolVersion, "");
            var admin = await serverForLogin.GetAdminAsync(therapist.AdminID, sessionInfo);
            return new Tuple<Therapist, SessionInfo, Admin>(therapist, sessionInfo, admin);
        }
        #endregion
    }
}
