/*
 * Keeps the live state of a training room: each panel instance from a subscription gets a wrapper
 * holding its logged-in patients, its connection endpoint, its last reported state and incoming
 * video frames. Task results arrive as XML snapshots and are merged, not appended.
 * TherapeuticTaskReport.CreateOrUpdateReport finds or creates a report by its TimeStarted ticks.
 * Each of its statistics elements then goes through TherapeuticTaskResults.CreateOrUpdateResults,
 * which merges finish time, idles and statistics. Every child collection is a BlockingCollection
 * created on first read, so callers never see null.
 */
using GalaSoft.MvvmLight;
using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Common.Services;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Timers;
using System.Xml.Linq;

#pragma warning disable CS1591

namespace Evvanor.VR.WebServicesClient._TrainingRoom
{
    /// <summary>
    /// Live view of one patient logged in at a panel instance, with name properties for data
    /// binding.
    /// </summary>
    public class PatientLive : ObservableObject, IPatient
    {
        private PatientPanelInstanceLive parent;
        private string id, firstName, lastName;
        private BlockingCollection<WorkoutReport> workoutReports;
        private DateTime timeLoggedIn;
        private IDialogService dialogService;

        public PatientLive(PatientPanelInstanceLive parent, string id, string firstName, string lastName, DateTime timeLoggedIn)
        {
            this.id = id;
            this.firstName = firstName;
            this.lastName = lastName;
            this.timeLoggedIn = timeLoggedIn;
            this.parent = parent;
            // Resolved once per patient and used only to look up localized text in DisplayedName,
            // so IDialogService must be registered with InstanceFactory before any patient is
            // created.
            dialogService = InstanceFactory.GetInstance<IDialogService>();
        }

        public DateTime TimeLoggedIn
        {
            get { return timeLoggedIn; }
            set { timeLoggedIn = value; }
        }

        private DateTime timeStamp;
        public DateTime TimeStamp
        {
            get { return timeStamp; }
            // Raises change notifications for FullName and DisplayedName rather than TimeStamp, so
            // bound views re-read the name whenever a newer update is stamped on the patient.
            set { timeStamp = value; RaisePropertyChanged("FullName"); RaisePropertyChanged("DisplayedName"); }
        }

        public string ID { get { return id; } }
        public string FirstName { get { return firstName; } }
        public string LastName { get { return lastName; } }
        /// <summary>
        /// The space is added only when both parts are non-blank: "Ana" and "Lee" give "Ana Lee",
        /// while "Ana" and "" give "Ana" with no trailing space.
        /// </summary>
        public string FullName { get { string space = !String.IsNullOrWhiteSpace(firstName) && !String.IsNullOrWhiteSpace(lastName) ? " " : ""; return firstName + space + lastName; } }
        /// <summary>
        /// Created on first read, so callers can add reports without a null check.
        /// </summary>
        public BlockingCollection<WorkoutReport> WorkoutReports { get { return workoutReports ?? (workoutReports = new BlockingCollection<WorkoutReport>()); } }
        public PatientPanelInstanceLive Parent { get { return parent; } }

        /// <summary>
        /// Finds the position by ID match rather than by reference. For Patients holding A, B and C
        /// it returns 1 for B, and -1 when there is no parent or no entry carries this ID.
        /// </summary>
        public int IndexInParentingCollection
        {
            get
            {
                int counter = 0;
                if (Parent != null)
                {
                    foreach (PatientLive p in Parent.Patients)
                    {
                        if (p.ID == ID) { return counter; }
                        counter++;
                    }
                }
                return -1;
            }
        }

        public String DisplayedName
        {
            get
            {
                // For an anonymous ID such as "anonym#7", the prefix is replaced by the dialog
                // service's text for the key "anonym", followed by a space and "7", which is the
                // part after the first '#'.
                if (IsAnonymous && ID.Split('#')[0] == "anonym") {
                    return dialogService.GetText("anonym") + " " + ID.Split('#')[1];
                }
                // Other anonymous IDs are shown raw, so no stored name is ever displayed for them.
                if (IsAnonymous) {
                    return ID;
                }
                // Named patients fall back to the ID when both name parts are blank.
                return String.IsNullOrWhiteSpace(FullName) ? ID : FullName;
            }
        }
        public bool IsLocalOnly { get { return User.IsUserLocalOnly(ID); } }
        public bool IsAnonymous { get { return Patient.IsPatientAnonymous(ID); } }
    }

    /// <summary>
    /// Results of one run of a therapeutic task inside a TherapeuticTaskReport, identified by
    /// TimeStarted and extended by later XML snapshots until a finish time arrives.
    /// </summary>
    public class TherapeuticTaskResults
    {
        /// <summary>
        /// Find-or-create keyed by start time. For Results-type reports the key is the report's own
        /// TaskTimeStarted, so every statistics element merges into one run. Other types read each
        /// element's TimeStarted ticks, so each start time yields its own run. SingleOrDefault
        /// throws if two runs share a start time, so this key must stay unique.
        /// </summary>
        public static TherapeuticTaskResults CreateOrUpdateResults(TherapeuticTaskReport parent, XElement xElemStatistics, DateTime timeStamp)
        {
            DateTime timeStarted = parent.TaskType == TherapeuticTaskTypes.Results ? parent.TaskTimeStarted : new DateTime(Int64.Parse(xElemStatistics.Attribute("TimeStarted").Value));
            TherapeuticTaskResults therapeuticTask = parent.TherapeuticTasks.SingleOrDefault(x => x.TimeStarted == timeStarted);

            // New runs are appended, which WasModified relies on: only the last entry of the
            // report counts as unmodified.
            if (therapeuticTask == null)
            {
                therapeuticTask = new TherapeuticTaskResults(parent, xElemStatistics, timeStarted, timeStamp);
                parent.TherapeuticTasks.Add(therapeuticTask);
            }
            else
            {
                therapeuticTask.Update(xElemStatistics, timeStamp);
            }

            return therapeuticTask;
        }

        /// <summary>
        /// Builds a run with no parent report, a KinectOne segment and an empty Guid, ending 360
        /// seconds after timeStarted. Because the parent is null, members that go through
        /// TherapeuticTaskReport, such as IsIncomplete or WorkoutReport, cannot be read on it.
        /// </summary>
        public static TherapeuticTaskResults CreateFakeResultsTemp(DateTime timeStarted)
        {
            TherapeuticTask task = new TherapeuticTask(new WorkoutSegment(null, new Device(HardwareType.KinectOne), new Guid()), 100, 0, -1, -1, null);
            return new TherapeuticTaskResults(null, task, timeStarted, timeStarted.AddSeconds(360));
        }


        /// <summary>
        /// Parses the inline XML twice: w becomes a Workout, and the other string together with
        /// that workout becomes a WorkoutTemplate. The result wraps the first task of the first
        /// segment, using fixed tick values for start and stamp.
        /// </summary>
        public static TherapeuticTaskResults CreateFakeResultsMultitestTemp()
        {
            string stringWorkoutTemplate =  @"<WorkoutTemplate Name=""Workout"" Description="""">
        <workoutSegment HardwareType=""GammaPlatform"" Duration=""0"" Id=""ee2cb951-5258-4f7c-8a64-69ca85dcf7e1"" Type=""Evaluation"">
          <therapeuticTask TherapeuticTaskId=""128"" InstanceId=""5b036502-d67c-4a3d-b3cf-d1b0d830e8d9"" ControlModeId=""105"" Config=""bc91aafb"">
            <parameters Level=""a708c89b"">
              <Protocol Name=""standingUpAndSittingDown"" Id=""1"">
                <Phase Name=""standingUp"" />
                <Phase Name=""stabilization"" />
                <Phase Name=""sittingDown"" />
              </Protocol>
              <MinitaskDuration>30</MinitaskDuration>
              <Boolean type=""showFeedback"" > true</Boolean>
            </parameters>
          </therapeuticTask>
        </workoutSegment>
      </WorkoutTemplate>";

            string w = @"<WorkoutTemplate Name=""Workout"" Description="""">
        <workoutSegment HardwareType=""GammaPlatform"" Duration=""0"" Id=""ee2cb951-5258-4f7c-8a64-69ca85dcf7e1"" Type=""Evaluation"">
          <therapeuticTask TherapeuticTaskId=""128"" InstanceId=""5b036502-d67c-4a3d-b3cf-d1b0d830e8d9"" ControlModeId=""105"" Config=""bc91aafb"">
            <parameters Level=""a708c89b"">
              <Protocol Name=""standingUpAndSittingDown"" Id=""1"">
                <Phase Name=""standingUp"" />
                <Phase Name=""stabilization"" />
                <Phase Name=""sittingDown"" />
              </Protocol>
              <MinitaskDuration>30</MinitaskDuration>
              <Boolean type=""showFeedback"" > true</Boolean>
            </parameters>
          </therapeuticTask>
        </workoutSegment>
      </WorkoutTemplate>";

      Workout wt = new Workout(w, 1, "1", "1", new Guid(), PreplayDurationPreset.None);
      Evvanor.VR.WebServicesClient.Server.WorkoutTemplate WT2 = new Evvanor.VR.WebServicesClient.Server.WorkoutTemplate(stringWorkoutTemplate, wt);

            DateTime timeStarted = new DateTime(636234436282158828);
            DateTime timeStamp = new DateTime(636234436581408615);

            return new TherapeuticTaskResults(null, WT2.Segments[0].Tasks[0], timeStarted, timeStamp);
        }

        /// <summary>
        /// Wraps an already built task. No statistics are parsed, so IsFinished stays false and
        /// Statistics and Idles start empty.
        /// </summary>
        private TherapeuticTaskResults(TherapeuticTaskReport parent, TherapeuticTask therapeuticTask, DateTime timeStarted, DateTime timeTo)
        {
            this.TherapeuticTaskReport = parent;
            this.TherapeuticTask = therapeuticTask;
            this.TimeStarted = timeStarted;
            this.TimeTo = timeTo;
        }

        /// <summary>
        /// Requires a parent whose WorkoutReportSegment and Device are set. The task is built from
        /// the statistics element plus the segment's device and the report's task and instance ids,
        /// and Update then fills the finish time, idles and statistics.
        /// </summary>
        private TherapeuticTaskResults(TherapeuticTaskReport parent, XElement xElemStatistics, DateTime timeStarted, DateTime timeStamp)
        {
            TherapeuticTaskReport = parent;
            TherapeuticTask = new TherapeuticTask(xElemStatistics, parent.WorkoutReportSegment.Device.Id, parent.TherapeuticTaskId, parent.TherapeuticTaskInstanceId);
            TimeStarted = timeStarted;
            TimeTo = timeStamp;
            Update(xElemStatistics, timeStamp);
        }
        public TherapeuticTaskReport TherapeuticTaskReport { get; private set; }
        public TherapeuticTask TherapeuticTask { get; private set; }
        public DateTime TimeTo { get; private set; }
        public bool IsFinished { get; private set; }
        /// <summary>
        /// A run is incomplete when its report was force-stopped or when a later run superseded it.
        /// </summary>
        public bool IsIncomplete { get { return TherapeuticTaskReport.ForcedStop || (WasModified); } }
        /// <summary>
        /// Compares by reference with the report's last run. With runs r1 and r2, r1 reports true
        /// and r2 false; a run appended later flips r2 to true.
        /// </summary>
        public bool WasModified { get { return (!Object.ReferenceEquals(TherapeuticTaskReport.TherapeuticTasks.Last(), this)); } }
        public DateTime TimeStarted { get; private set; }
        public DateTime TaskTimeStarted { get { return TherapeuticTaskReport.TaskTimeStarted; } }
        private BlockingCollection<Statistic> statistics;
        private BlockingCollection<TherapeuticTaskIdle> idles;
        public BlockingCollection<Statistic> Statistics { get { return statistics ?? (statistics = new BlockingCollection<Statistic>()); } }
        public BlockingCollection<TherapeuticTaskIdle> Idles { get { return idles ?? (idles = new BlockingCollection<TherapeuticTaskIdle>()); } }
        /// <summary>
        /// True only for Preplay tasks whose last idle exists and is unfinished. With no idles, the
        /// null-conditional gives null, null == false is false, and the result is false.
        /// </summary>
        public bool IsDuringPreplay { get { return (TherapeuticTask.TaskType == TherapeuticTaskTypes.Preplay && Idles.LastOrDefault()?.IsFinished == false); } }
        public WorkoutReport WorkoutReport { get { return TherapeuticTaskReport.WorkoutReportSegment.WorkoutReport; } }
        public Int64 WorkoutId { get { return WorkoutReport.WorkoutId; } }
        public Guid SegmentId { get { return TherapeuticTaskReport.WorkoutReportSegment.Id; } }
        public int SegmentIndex { get { return TherapeuticTaskReport.WorkoutReportSegment.Index; } }
        public HardwareType Device { get { return TherapeuticTaskReport.WorkoutReportSegment.Device.Id; } }
        /// <summary>
        /// Copies the workout's task list and returns the position of this run in it, or -1 if it
        /// is absent.
        /// </summary>
        public int IndexInParentingCollection { get { return WorkoutReport.TherapeuticTasks.ToList().IndexOf(this); } }
        /// <summary>
        /// Only tasks with id 128 or 149 are routed to analysis.
        /// </summary>
        public bool IsForAnalysis { get { return TherapeuticTask.Id == 128 || TherapeuticTask.Id == 149; } }
        /// <summary>
        /// Analysis also needs the whole workout finished and this run neither force-stopped nor
        /// superseded.
        /// </summary>
        public bool CanBeAnalyzed { get { return IsForAnalysis && WorkoutReport.Workout.IsFinished && !IsIncomplete; } }

        public bool IsForVideoReport
        {
            get
            {
                // The video report is for finished, complete runs not routed to analysis that
                // carry at least one VideoData statistic of type 13.
                return (WorkoutReport.Workout.IsFinished && !IsIncomplete && !IsForAnalysis && Statistics.Any(stat => stat.StatisticCategory == StatisticCategories.VideoData && stat.StatisticType == 13));

            }
        }
        public bool HasSkeletonData { get { return Statistics.Any(stat => stat.IsSkeleton); } }
        /// <summary>
        /// Analysis is considered done once the workout metadata holds a therapeuticTask element
        /// whose TimeStarted ticks equal this run's start.
        /// </summary>
        public bool HasBeenAnalyzed { get { return XMetadata != null; } }

        public XElement XMetadata
        {
            get
            {
                XElement xMetadata = WorkoutReport.Workout.XMetadata;
                if (xMetadata == null) { return null; }
                IEnumerable<XElement> xTasks = xMetadata.Elements("therapeuticTask");
                if (xTasks == null) { return null; }
                // Every therapeuticTask element in the metadata needs a TimeStarted attribute,
                // since the non-nullable Int64 cast throws on a missing one.
                return xTasks.FirstOrDefault<XElement>(e => (Int64)e.Attribute("TimeStarted") == TimeStarted.Ticks);
            }
        }

        /// <summary>
        /// Called on creation and on every later snapshot: TimeTo moves forward, and idles and
        /// statistics are merged through their own CreateOrUpdate factories instead of being
        /// duplicated.
        /// </summary>
        private void Update(XElement xStatistics, DateTime timeStamp)
        {
            updateTimeTo(xStatistics, timeStamp);
            addIdles(xStatistics);
            addStatistics(xStatistics);
        }

        private void updateTimeTo(XElement xStatistics, DateTime timeStamp)
        {
            // A run counts as finished once the snapshot carries TimeFinished. TimeTo then holds
            // those ticks; otherwise it holds the stamp of the latest snapshot, so an open run
            // stretches to the newest update.
            IsFinished = xStatistics.Attribute("TimeFinished") != null;
            TimeTo = IsFinished ? new DateTime(Int64.Parse(xStatistics.Attribute("TimeFinished").Value)) : timeStamp;
        }

        private void addIdles(XElement xStatistics)
        {
            // The idles element is optional, and an absent one leaves the existing idles
            // untouched.
            if (xStatistics.Element("idles") != null)
            {
                foreach (XElement xElemIdle in xStatistics.Element("idles").Elements("idle"))
                {
                    TherapeuticTaskIdle.CreateOrUpdateIdle(this, xElemIdle);
                }
            }
        }

        private void addStatistics(XElement xStatistics)
        {
            // Only direct statistic children are read; each one is matched and merged by the
            // Statistic factory.
            foreach (XElement xElemStatistic in xStatistics.Elements("statistic"))
            {
                Statistic.CreateOrUpdateStatistic(this, xElemStatistic);
            }
        }
    }

    /// <summary>
    /// Live state of one panel instance: its network endpoint, logged-in patients, last reported
    /// state and video frames, exposed through property-change notifications.
    /// </summary>
    public class PatientPanelInstanceLive : ObservableObject
    {
        private BlockingCollection<PatientLive> _patients;
        public BlockingCollection<PatientLive> Patients { get { return _patients ?? (_patients = new BlockingCollection<PatientLive>()); } }
        public DateTime TimeStamp { get; set; }
        public PatientPanelInstance PatientPanelInstance { get; private set; }

        /// <summary>
        /// Connected simply means an endpoint has been assigned.
        /// </summary>
        public bool IsConnected { get { return IpEndPoint != null; } }

        /// <summary>
        /// Returns false when not connected. In Standalone or Unittest mode it is also false when
        /// no "WS" IServer is registered and the license is offline. Other server types check the
        /// instance's license flag instead.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                if (!IsConnected) { return false; }
                ServerTypes type = InstanceFactory.GetInstance<ServerTypes>();
                if (type == ServerTypes.Standalone || type == ServerTypes.Unittest)
                {
                    bool regWS = InstanceFactory.HasRegistered<IServer>("WS");
                    if (!regWS && PatientPanelInstance.IsOfflineLicense) { return false; }

                }
                else
                {
                    if (PatientPanelInstance.IsOnlineLicense) { return false; }
                }
                return true;
            }
        }

        public IPEndPoint IpEndPoint { get; set; }
        public bool IsSomeoneLoggedIn { get { return Patients.Count > 0; } }
        /// <summary>
        /// True when any logged-in patient has at least one workout report that is still loading.
        /// </summary>
        public bool IsLoadingWorkout { get { return Patients.Any(p => p.WorkoutReports.LastOrDefault(wr => wr.IsLoading) != null); } }
        public List<String> ButtonsData { get; set; }
        public PPIState State { get; set; }

        public event EventHandler VideoStreamLost;
        public event EventHandler VideoStreamFrameReceived;
        public byte[] _videoStreamFrame;
        /// <summary>
        /// Each new frame restarts a one-second watchdog. If no frame follows within 1000 ms, the
        /// timer clears the frame, raises both notifications and fires VideoStreamLost. For
        /// example, frames at 0 ms and 600 ms followed by silence trigger the loss about 1600 ms
        /// in.
        /// </summary>
        public byte[] VideoStreamFrame
        {
            get { return _videoStreamFrame; }
            set
            {
                _videoStreamFrame = value;

                if (_videoStreamTimer == null)
                {
                    _videoStreamTimer = new System.Timers.Timer();
                    _videoStreamTimer.Interval = 1000;
                    // Without a SynchronizingObject, System.Timers.Timer raises Elapsed on a
                    // thread-pool thread. VideoStreamLost subscribers and property-change
                    // listeners are therefore called off the thread that set the frame.
                    _videoStreamTimer.Elapsed += (s, e) =>
                    {
                        _videoStreamTimer.Stop();
                        _videoStreamTimer.Dispose();
                        _videoStreamTimer = null;
                        _videoStreamFrame = null;
                        RaisePropertyChanged("VideoStreamFrame");
                        RaisePropertyChanged("IsVideoStreamOn");
                        VideoStreamLost?.Invoke(this, EventArgs.Empty);
                    };
                 }
                // Stop then Start resets the countdown, so only a full second without frames ends
                // the stream.
                _videoStreamTimer.Stop();
                _videoStreamTimer.Start();
                RaisePropertyChanged("VideoStreamFrame");
                RaisePropertyChanged("IsVideoStreamOn");
                VideoStreamFrameReceived?.Invoke(this, EventArgs.Empty);

            }
        }
        public bool IsVideoStreamOn
        {
            get { return VideoStreamFrame != null; }
        }

        private System.Timers.Timer _videoStreamTimer = null;

        public PatientPanelInstanceLive(PatientPanelInstance patientPanelInstance)
        {
            ButtonsData = new List<string>();
            PatientPanelInstance = patientPanelInstance;
        }

        /// <summary>
        /// Assigns an endpoint on IPAddress.Any with port 21 so that IsConnected is true without a
        /// real connection.
        /// </summary>
        public static PatientPanelInstanceLive FakePatientPanelInstanceLive(string name)
        {
            return new PatientPanelInstanceLive(PatientPanelInstance.FakePatientPanelInstance(name)) { IpEndPoint = new IPEndPoint(IPAddress.Any, 21) };
        }


        public static PatientPanelInstanceLive FakePatientPanelInstanceLive(PatientPanelInstance ppi)
        {
            return new PatientPanelInstanceLive(ppi) { IpEndPoint = new IPEndPoint(IPAddress.Any, 21) };
        }

        /// <summary>
        /// Replaces the collection instead of draining it. Callers that still hold the old
        /// collection keep seeing the old patients.
        /// </summary>
        public void ClearPatients()
        {
            _patients = new BlockingCollection<PatientLive>();
            RaisePropertyChanged("Patients");
        }

        /// <summary>
        /// Requires a TimeStamp attribute, because the Int64 cast throws when it is absent. State
        /// is optional and a missing one gives a null Name. The stamp changes only when the name
        /// changes: Idle at t1, Idle at t2 and Training at t3 leave TimeStamp at t1, then t1, then
        /// t3, so it records when the current state began.
        /// </summary>
        public void UpdateState(XElement xStatistics)
        {
            DateTime timeStamp = new DateTime((Int64)xStatistics.Attribute("TimeStamp"));
            if (State == null) { State = PPIState.NoState; }
            PPIState lastState = State;
            // A new PPIState object replaces the old one on each update, so references held
            // elsewhere keep the previous name and stamp.
            State = new PPIState();
            State.Name = xStatistics.Attribute("State")?.Value;
            State.TimeStamp = lastState.Name != State.Name ? timeStamp : lastState.TimeStamp;
        }
        public class PPIState
        {
            /// <summary>
            /// Returns a fresh instance on each read, with a null Name and DateTime.MinValue as its
            /// stamp.
            /// </summary>
            public static PPIState NoState { get { return new PPIState() { TimeStamp = DateTime.MinValue }; } }
            public string Name { get; set; }
            public DateTime TimeStamp { get; set; }
            public enum States { AgreementAcceptance, AgreementPresenter }
            /// <summary>
            /// Compares the received name with the enum member names as strings.
            /// </summary>
            public bool IsAcceptingAgreements() { return Name == States.AgreementAcceptance.ToString() || Name == States.AgreementPresenter.ToString(); }
        }
    }

    /// <summary>
    /// Holds the live wrappers for all panel instances of a subscription, with lookups by patient
    /// and by instance.
    /// </summary>
    public class TrainingRoom
    {
        private BlockingCollection<PatientPanelInstanceLive> _patientPanelInstances;
        public BlockingCollection<PatientPanelInstanceLive> PatientPanelInstances
        {
            get
            {
                if (_patientPanelInstances == null) { _patientPanelInstances = new BlockingCollection<PatientPanelInstanceLive>(); }
                return _patientPanelInstances;
            }
        }

        /// <summary>
        /// Creates one live wrapper for each panel instance in the subscription, in the
        /// subscription's order.
        /// </summary>
        public TrainingRoom(Subscription subscription)
        {
            foreach (PatientPanelInstance patientPanelInstance in subscription.PatientPanelInstances)
            {
                PatientPanelInstanceLive patientPanelInstanceLive = new PatientPanelInstanceLive(patientPanelInstance);
                PatientPanelInstances.Add(patientPanelInstanceLive);
            }
        }

        /// <summary>
        /// Scans panels in order and returns the first patient with a matching ID, or null when
        /// none matches.
        /// </summary>
        public PatientLive FindPatient(string patientId)
        {
            foreach (PatientPanelInstanceLive patientPanelInstance in PatientPanelInstances)
            {
                foreach (PatientLive patient in patientPanelInstance.Patients)
                {
                    if (patient.ID == patientId) { return patient; }
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the same search as FindPatient but returns the panel where the patient is logged
        /// in.
        /// </summary>
        public PatientPanelInstanceLive WhereIsLoggedIn(string patientId)
        {
            return PatientPanelInstances.FirstOrDefault(p => p.Patients.Any(patient => patient.ID == patientId));
        }

        /// <summary>
        /// Looks up by GlobalId and returns the underlying PatientPanelInstance, or null when no
        /// wrapper matches.
        /// </summary>
        public PatientPanelInstance FindInstance(Guid patientPanelInstanceId)
        {
            return PatientPanelInstances.FirstOrDefault(e => e.PatientPanelInstance.GlobalId == patientPanelInstanceId)?.PatientPanelInstance;
        }

        /// <summary>
        /// Drains with Take, checking Count before each call because Take blocks on an empty
        /// collection.
        /// </summary>
        public void Clear()
        {
            while (PatientPanelInstances.Count > 0)
            {
                PatientPanelInstances.Take();
            }
        }
    }

    /// <summary>
    /// One task occurrence within a workout segment, identified by its TimeStarted ticks and
    /// rebuilt from repeated XML snapshots.
    /// </summary>
    public class TherapeuticTaskReport
    {
        /// <summary>
        /// Find-or-create keyed by TimeStarted. SingleOrDefault throws if two reports in the
        /// segment share a start time.
        /// </summary>
        public static void CreateOrUpdateReport(WorkoutReportSegment parent, XElement xElemTherapeuticTask, DateTime timeStamp)
        {
            DateTime taskTimeStarted = new DateTime(Int64.Parse(xElemTherapeuticTask.Attribute("TimeStarted").Value));
            TherapeuticTaskReport ttr = parent.TherapeuticTaskReports.SingleOrDefault(wr => wr.TaskTimeStarted == taskTimeStarted);

            if (ttr == null)
            {
                ttr = new TherapeuticTaskReport(parent, xElemTherapeuticTask, timeStamp);
                parent.TherapeuticTaskReports.Add(ttr);
            }
            else
            {
                ttr.Update(xElemTherapeuticTask, timeStamp);
            }
        }

        /// <summary>
        /// Every field is set before Update because the results code it calls reads TaskType,
        /// TaskTimeStarted, the task and instance ids and the segment's device.
        /// </summary>
        private TherapeuticTaskReport(WorkoutReportSegment parent, XElement xElemTherapeuticTask, DateTime timeStamp)
        {
            WorkoutReportSegment = parent;
            TaskTimeStarted = new DateTime(Int64.Parse(xElemTherapeuticTask.Attribute("TimeStarted").Value));
            TherapeuticTaskId = (int)xElemTherapeuticTask.Attribute("TherapeuticTaskId");
            TherapeuticTaskInstanceId = (Guid)xElemTherapeuticTask.Attribute("InstanceId");
            TaskType = TherapeuticTask.GetTaskType(TherapeuticTaskId);
            Update(xElemTherapeuticTask, timeStamp);
        }

        private BlockingCollection<WorkoutPause> _pauses;
        private BlockingCollection<TherapeuticTaskResults> _therapeuticTasks;
        public BlockingCollection<WorkoutPause> Pauses
        {
            get
            {
                return _pauses ?? (_pauses = new BlockingCollection<WorkoutPause>());
            }
        }
        public BlockingCollection<TherapeuticTaskResults> TherapeuticTasks
        {
            get
            {
                return _therapeuticTasks ?? (_therapeuticTasks = new BlockingCollection<TherapeuticTaskResults>());
            }
        }
        public WorkoutReportSegment WorkoutReportSegment { get; private set; }
        public DateTime TaskTimeStarted { get; private set; }
        public int TherapeuticTaskId { get; private set; }
        public Guid TherapeuticTaskInstanceId { get; private set; }
        public bool ForcedStop { get; private set; }
        /// <summary>
        /// A report is finished once its segment is finished or once a later report has been
        /// appended after it.
        /// </summary>
        public bool IsFinished { get { return WorkoutReportSegment.IsFinished || !Object.ReferenceEquals(WorkoutReportSegment.TherapeuticTaskReports.Last(), this); } }
        public TherapeuticTaskTypes TaskType { get; private set; }

        private void Update(XElement xElemTherapeuticTask, DateTime timeStamp)
        {
            // A missing ForcedStop attribute means false; otherwise its boolean value is taken.
            ForcedStop = xElemTherapeuticTask.Attribute("ForcedStop") != null && (bool)xElemTherapeuticTask.Attribute("ForcedStop");
            // Each statistics element creates or updates one run, and configuration is refreshed
            // after each.
            foreach (XElement xElemResults in xElemTherapeuticTask.Elements("statistics"))
            {
                TherapeuticTaskResults therapeuticTask = TherapeuticTaskResults.CreateOrUpdateResults(this, xElemResults, timeStamp);
                updateConfigTaskControlModeAndParameters(xElemTherapeuticTask, therapeuticTask);
            }
            updatePauses(xElemTherapeuticTask, timeStamp);
        }

        private void updateConfigTaskControlModeAndParameters(XElement xElemTherapeuticTask, TherapeuticTaskResults therapeuticTask)
        {
            // For Results-type tasks the control mode and parameters always come from the last
            // statistics element. Since all their elements merge into one run, it ends up with the
            // newest configuration.
            if (TaskType == TherapeuticTaskTypes.Results)
            {
                XElement xResults = xElemTherapeuticTask.Elements("statistics").Last();
                therapeuticTask.TherapeuticTask.ControlModeId = (int)xResults.Attribute("ControlModeId");
                therapeuticTask.TherapeuticTask.LoadParameters(xResults.Element("parameters"));
            }
        }

        /// <summary>
        /// The pauses element is optional. Each pause is merged by the WorkoutPause factory with
        /// the snapshot's stamp.
        /// </summary>
        private void updatePauses(XElement xElemTherapeuticTask, DateTime timeStamp)
        {
            if (xElemTherapeuticTask.Element("pauses") != null)
            {
                foreach (XElement xElemPause in xElemTherapeuticTask.Element("pauses").Elements("pause"))
                {
                    WorkoutPause.CreateOrUpdatePause(this, xElemPause, timeStamp);
                }
            }
        }
    }
}
#pragma warning restore CS1591
