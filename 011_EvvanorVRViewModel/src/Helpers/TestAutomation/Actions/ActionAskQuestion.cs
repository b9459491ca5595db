/*
 * Runs one question step of an automated test in one of two modes: with recordings it replays the
 * reference task and waits for it to end, and live it asks the question and waits for an answer.
 * The question is announced on the MvvmLight "ask" channel, and the answer comes back on the
 * "respond" channel, which sets Question.Passed. Replay mode reads the reference duration from the
 * stats file, then polls the patient's workout report until the last task finishes or runs at
 * least that long. RunComparer afterwards scores the replay on a background task.
 */
using Evvanor.Common.DataComparer;
using Evvanor.Common.TestAutomation;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using _TrainingRoom = Evvanor.VR.WebServicesClient._TrainingRoom;

namespace Evvanor.VR.ViewModel.Helpers.TestAutomation.Actions
{
    public class ActionAskQuestion : ActionBase, ITestAction
    {
        public Question Question { get; }

        public ActionRequestWorkout ParentAction { get; private set; }

        public ActionAskQuestion(XElement xAction, Test parent, ActionRequestWorkout parentAction) : base(xAction, parent)
        {
            ParentAction = parentAction;
            Question = new Question(this.xAction.Element("Question"), this);

            // Only live runs (no records) listen for answers; the handler copies Passed only when
            // the answered question matches this one on DesignInputId, ExpectedOutput and Input,
            // so answers meant for other questions are ignored.
            if (!Parent.HasRecords)
            {
                // Unregistering first keeps this recipient from holding two "respond" handlers
                // under the same token.
                Messenger.Default.Unregister<Question>(this, "respond");
                Messenger.Default.Register<Question>(this, "respond", (question) =>
                {
                    if (question.DesignInputId == Question.DesignInputId && question.ExpectedOutput == Question.ExpectedOutput && question.Input == Question.Input)
                    {
                        this.Question.Passed = question.Passed;
                    }
                });
            }
        }

        public async Task PerformAction()
        {
            if (Parent.HasRecords)
            {
                long referenceDuration = GetReferenceTaskDuration();
                // Blocks until the replayed task completes or the test stops running.
                await PlayTaskRecording(referenceDuration);
            }
            else
            {
                Messenger.Default.Send(Question, "ask");

                Question.IsActive = true;
                // Passed is reset to null here because LIVE_AWAITER waits on exactly that state.
                Question.Passed = null;

                await LIVE_AWAITER();

                // A result is saved only when the wait ended with an answer, not when the test was
                // stopped.
                if (Parent.IsRunning)
                {
                    Question.SaveResultInFile();
                }
            }
        }

        /// <summary>
        /// Compares the recordings under ParentAction.PathProvider with the report elements for the
        /// test purpose, sets Passed from the outcome, appends the comparer's report entries to the
        /// test and saves the result. Any exception is passed to Handle with the recording id and
        /// purpose instead of faulting the task.
        /// </summary>
        public Task RunComparer()
        {
            return Task.Run(() =>
            {
                try
                {
                    var comparer = new TestPlayerComparer();

                    Question.Passed = comparer.Compare(ParentAction.PathProvider, TestPurpose.GetReportElements(Parent.Purpose));
                    Parent.Reports.AddRange(comparer.Report.Children);

                    Question.SaveResultInFile();
                }
                catch (Exception e)
                {
                    e.Handle("RC()", ParentAction.RecordingId, Parent.Purpose.ToString());
                }
            });
        }

        /// <summary>
        /// Reads the reference (true) stats file and returns TimeFinished minus TimeStarted; for
        /// example 1000 and 4500 give 3500.
        /// </summary>
        private long GetReferenceTaskDuration()
        {
            XElement stats = XElement.Parse(File.ReadAllText(ParentAction.PathProvider.GetStatsPath(true)));
            var timeStarted = Convert.ToInt64(stats.Attribute("TimeStarted").Value);
            return Convert.ToInt64(stats.Attribute("TimeFinished").Value) - timeStarted;
        }

        private async Task PlayTaskRecording(long referenceDuration)
        {
            var wr = GetWorkoutReport();
            var tt = GetLastActiveTask(wr);

            var delay = new TimeSpan(0, 0, 0, 0, 1);

            // The report is fetched anew on every pass so the loop sees the task's latest
            // progress.
            while (true)
            {
                wr = GetWorkoutReport();
                tt = GetLastActiveTask(wr);

                if (IsTaskCompleted(tt, referenceDuration))
                {
                    break;
                }

                if (!Parent.IsRunning)
                {
                    break;
                }

                await Task.Delay(delay);
            }
        }

        /// <summary>
        /// Returns the last task across all task reports of the segment chosen for the purpose, or
        /// null when there is no report or no matching segment.
        /// </summary>
        private _TrainingRoom.TherapeuticTaskResults GetLastActiveTask(WorkoutReport wr)
        {
            if (wr == null)
            {
                return null;
            }

            var segment = wr.WorkoutReportSegments.FirstOrDefault(s => s.Id == ChoosePurposeRelatedSegment(wr).Id);
            if (segment == null)
            {
                return null;
            }
            return segment.TherapeuticTaskReports.SelectMany(ttr => ttr.TherapeuticTasks).LastOrDefault();
        }

        private bool IsTaskCompleted(_TrainingRoom.TherapeuticTaskResults tt, long referenceDuration)
        {
            if (tt == null)
            {
                return false;
            }

            if (tt.IsFinished)
            {
                return true;
            }

            // An unfinished task still counts as complete once it has run for the reference
            // duration.
            if (IsTaskReplayFinished(tt, referenceDuration))
            {
                return true;
            }

            return false;
        }

        private bool IsTaskReplayFinished(_TrainingRoom.TherapeuticTaskResults tt, long referenceDuration)
        {
            // Live duration is the span from TimeStarted to TimeTo, compared against the reference
            // duration.
            long liveDuration = tt.TimeTo.Ticks - tt.TimeStarted.Ticks;
            return referenceDuration <= liveDuration;
        }

        /// <summary>
        /// Exercise-related purposes use the first segment whose type is not NotActiveSegment,
        /// RestStart uses the first NotActiveSegment, and any other purpose throws.
        /// </summary>
        private WorkoutSegment ChoosePurposeRelatedSegment(WorkoutReport wr)
        {
            switch (Parent.Purpose)
            {
                case TestPurposes.ExcercisePlayback:
                case TestPurposes.ExcerciseVisualizerStart:
                case TestPurposes.ExcerciseVisualizerStop:
                case TestPurposes.ExerciseSetBelowThreshold:
                case TestPurposes.ExerciseSetAboveThreshold:
                case TestPurposes.ExcerciseSetStart:
                case TestPurposes.ExcerciseSetFinish:
                case TestPurposes.ExerciseStart:
                case TestPurposes.ExerciseFinish:
                case TestPurposes.ExerciseModeInactive:
                case TestPurposes.ExerciseModeActive:
                case TestPurposes.ExerciseModeInterupted:
                case TestPurposes.ExerciseHandSwapped:
                case TestPurposes.ExerciseHandsReturned:
                case TestPurposes.ExerciseFocusArmStart:
                    return wr.Workout.WorkoutTemplate.Segments.FirstOrDefault(e => e.Type != WorkoutSegment.SegmentTypes.NotActiveSegment);

                case TestPurposes.RestStart:
                    return wr.Workout.WorkoutTemplate.Segments.FirstOrDefault(e => e.Type == WorkoutSegment.SegmentTypes.NotActiveSegment);
                default:
                    throw new Exception("Purpose not supported");
            }
        }

        /// <summary>
        /// Polls every 250 ms until an answer sets Passed or the test stops running.
        /// </summary>
        private async Task LIVE_AWAITER()
        {
            while (Question.Passed == null && Parent.IsRunning)
            {
                await Task.Delay(250);
            }
        }
    }
}
