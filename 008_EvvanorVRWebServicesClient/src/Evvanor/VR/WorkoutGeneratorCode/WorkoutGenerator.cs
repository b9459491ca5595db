/*
 * Builds a workout template from active control-mode and therapeutic-task presenters. The
 * constructor expands each active control mode into weighted copies and repeats them in rank order
 * to form a long list. Generate then assigns a game to each list entry, balancing the cognitive
 * share against reuse, and adds evaluations. It groups the results into one segment per device and
 * variant and fills each segment with games up to its time share. Finally it reorders and pairs
 * tasks, mirrors range parameters for opposite-variant tasks, trims repeated tail sequences and
 * drops tasks until the serialized size fits. _tasksToInclude is the shared working list and is
 * cleared at the start of each Generate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Contexts;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;

namespace Evvanor.VR.WorkoutGeneratorCode {
    public class WorkoutGenerator {
        /// <summary>
        /// Links one ranked control-mode entry to the therapeutic task chosen for it. It is the
        /// unit that Generate groups, orders and turns into TherapeuticTask objects.
        /// </summary>
        public class TaskToInclude {
            /// <summary>
            /// The parent supplies RandomizePercent, which is read on every Importance access.
            /// </summary>
            private readonly WorkoutGenerator _parent;
            private ControlModeElement _controlModeElement;
            private TherapeuticTaskElement _therapeuticTaskElement;
            /// <summary>
            /// Shared by all instances, so every entry draws from one sequence.
            /// </summary>
            private static readonly Random _rand = new Random(DateTime.Now.Millisecond);

            public TaskToInclude(WorkoutGenerator parent, ControlModeElement controlModeElement, TherapeuticTaskElement therapeuticTaskElement) {
                _parent = parent;
                _controlModeElement = controlModeElement;
                _therapeuticTaskElement = therapeuticTaskElement;
            }

            public ControlModeElement ControlModeElement => _controlModeElement;
            public TherapeuticTaskElement TherapeuticTaskElement => _therapeuticTaskElement;

            /// <summary>
            /// Looks up which device the chosen task maps to for this entry's control mode,
            /// matching on control-mode Id only. Candidates are ordered by the text of the device
            /// Id, so when several devices fit, the first by that text wins. If no pair matches,
            /// FirstOrDefault yields a default pair whose Value is null, and callers such as the
            /// grouping in Generate then dereference null.
            /// </summary>
            public Device Device => _therapeuticTaskElement.ControlModesSelectedForGenerator.OrderBy(m => m.Value.Id.ToString()).FirstOrDefault(m => m.Key.Id == _controlModeElement.ControlMode.Id).Value;

            /// <summary>
            /// Ranking score used by Generate to order tasks within a series. It is the control
            /// mode's importance plus the task's friendliness plus a random bonus in [0,
            /// RandomizePercent). Example: importance 10, friendliness 70, RandomizePercent 5 gives
            /// 80 to 84. Each read draws a new random value, so two reads of the same entry can
            /// differ.
            /// </summary>
            public int Importance {
                get {
                    var result = ControlModeElement.Importance + TherapeuticTaskElement.Friendliness;
                    if (_parent.RandomizePercent != 0) {
                        result += _rand.Next(0, _parent.RandomizePercent);
                    }
                    return result;
                }
            }

            /// <summary>
            /// Replaces the therapeutic task assigned to this entry.
            /// </summary>
            /// <param name="newTask"></param>
            public void ReplaceTherapeuticTask(TherapeuticTaskElement newTask) {
                // Only the task changes; the control-mode entry, and therefore the series index
                // and variant used for grouping, stays the same.
                _therapeuticTaskElement = newTask;
            }

            public override string ToString() {
                // Reading Importance here draws a new random value, so the printed score can
                // differ from the one used for ordering.
                return $"TT: {TherapeuticTaskElement.Id} | CM: {ControlModeElement.ControlMode.Id} | Var: {ControlModeElement.ControlMode.Variant} | FCM: {ControlModeElement.ControlMode.FriendlinessWithTTAndDevice} | FTT: {TherapeuticTaskElement.Friendliness}" +
                       $" | Serie: {ControlModeElement.IndexOfSerie} | CogDiff: {TherapeuticTaskElement.CognitiveDifficulty} | Importance: {Importance}";
            }
        }
        /// <summary>
        /// Added to the segment fill cutoff in Generate. It is also the default for
        /// randomizePercent, so randomization is off unless a value is passed.
        /// </summary>
        private const int DefaultPreplayDurationInSeconds = 0;
        /// <summary>
        /// Upper bound in estimated bytes, compared against GetStringSize of the serialized workout
        /// in EnsureWorkoutNotTooLarge.
        /// </summary>
        private const int MaxEntitySize = 60000;

        private readonly List<TherapeuticTaskPresenter> _therapeuticTaskPresenters;
        private readonly List<ControlModePresenter> _controlModePresenters;
        private readonly Device _deviceToUse;
        private readonly int _targetDuration;
        private readonly int _targetPhysicalDifficultyForWorkout;
        private readonly int _targetCognitiveDifficultyForWorkout;
        private readonly int _maxPhysicalDifficulty;
        private readonly int _maxCognitiveDifficulty;
        private readonly int _targetTaskDurationInSeconds;
        private readonly string _targetWorkoutName;
        /// <summary>
        /// Filled once by the constructor and reused by every Generate call. Each element becomes
        /// at most one game in GenerateTasksForControlModes.
        /// </summary>
        private readonly List<ControlModeElement> _orderedControlModes = new List<ControlModeElement>();
        private int _debugSingleTaskDuration = 8;//No need to bind from UI, multiple task per segment can be too problematic. If this value is 8 then 6 will be set as Duration.

        /// <summary>
        /// Shared working list. GenerateTasksForControlModes and GenerateEvaluations append to it,
        /// and GenerateTherapeuticTask reads it to find siblings and count reuse. Generate clears
        /// it before rebuilding.
        /// </summary>
        private readonly List<TaskToInclude> _tasksToInclude = new List<TaskToInclude>();

        /// <summary>
        /// Exclusive upper bound of the random bonus added to TaskToInclude.Importance; 0 disables
        /// the bonus.
        /// </summary>
        public int RandomizePercent { get; }

        public int TargetPhysicalDifficultyForWorkout => _targetPhysicalDifficultyForWorkout;
        public int TargetCognitiveDifficultyForWorkout => _targetCognitiveDifficultyForWorkout;
        public int MaxPhysicalDifficulty => _maxPhysicalDifficulty;
        public int MaxCognitiveDifficulty => _maxCognitiveDifficulty;

        /// <summary>
        /// use this for Asynchronous creation of the generator
        /// </summary>
        /// <param name="controlModePresenters"></param>
        /// <param name="therapeuticTaskPresenters"></param>
        /// <param name="deviceToUse"></param>
        /// <param name="targetDuration"></param>
        /// <param name="physicalDifficulty"></param>
        /// <param name="maxPhysicalDifficulty"></param>
        /// <param name="cognitiveDifficulty"></param>
        /// <param name="maxCognitiveDifficulty"></param>
        /// <param name="targetTaskDurationInSeconds"></param>
        /// <param name="targetWorkoutName"></param>
        /// <param name="randomizePercent"></param>
        /// <returns></returns>
        public static async Task<WorkoutGenerator> GetWorkoutGenerator(List<ControlModePresenter> controlModePresenters,
            List<TherapeuticTaskPresenter> therapeuticTaskPresenters, Device deviceToUse, int targetDuration,
            int physicalDifficulty, int maxPhysicalDifficulty, int cognitiveDifficulty, int maxCognitiveDifficulty, int targetTaskDurationInSeconds,
            string targetWorkoutName, int randomizePercent = DefaultPreplayDurationInSeconds) {
            // The constructor already builds the ordered control-mode list, which scans every
            // presenter's compatible tasks, so this runs it on the thread pool.
            var result = await Task.Run(() => new WorkoutGenerator(controlModePresenters, therapeuticTaskPresenters, deviceToUse, targetDuration, physicalDifficulty,
                maxPhysicalDifficulty, cognitiveDifficulty, maxCognitiveDifficulty,  targetTaskDurationInSeconds, targetWorkoutName, randomizePercent));
            return result;
        }

        public WorkoutGenerator(List<ControlModePresenter> controlModePresenters, List<TherapeuticTaskPresenter> therapeuticTaskPresenters,
            Device deviceToUse, int targetDuration, int physicalDifficulty, int maxPhysicalDifficulty, int cognitiveDifficulty, int maxCognitiveDifficulty, int targetTaskDurationInSeconds,
            string targetWorkoutName, int randomizePercent = DefaultPreplayDurationInSeconds) {
            _therapeuticTaskPresenters = therapeuticTaskPresenters;
            _controlModePresenters = controlModePresenters;
            _deviceToUse = deviceToUse;
            _targetDuration = targetDuration;
            _targetPhysicalDifficultyForWorkout = physicalDifficulty;
            _maxPhysicalDifficulty = maxPhysicalDifficulty;
            _targetCognitiveDifficultyForWorkout = cognitiveDifficulty;
            _maxCognitiveDifficulty = maxCognitiveDifficulty;
            _targetTaskDurationInSeconds = targetTaskDurationInSeconds;
            _targetWorkoutName = targetWorkoutName;
            RandomizePercent = randomizePercent;

            // Must run after all fields are set, because it reads the presenters, _targetDuration
            // and _targetTaskDurationInSeconds.
            GenerateOrderedControlModes();
        }

        /// <summary>
        /// Generate Workout Template based on all parameters from constructor
        /// </summary>
        /// <returns></returns>
        public WorkoutTemplate Generate() {
            // Generate may be called more than once. Without this, the tasks from earlier calls
            // would skew the usage counts and the cognitive share.
            _tasksToInclude.Clear();

            // Games are chosen before evaluations are added, so the running cognitive share and
            // the reuse counts in GenerateTherapeuticTask see only games.
            GenerateTasksForControlModes();
            GenerateEvaluations();

            var workoutTemplate = new WorkoutTemplate {Name = _targetWorkoutName};

            // Device.Id is a HardwareType, so segments come out in HardwareType order.
            var deviceGroups = _tasksToInclude.GroupBy(t => t.Device.Id).OrderBy(g => g.Key).ToList(); //we are grouping together tasks for each hardware type, to put all VectisMini tasks in one segment instead of having separate segments for each control mode
            foreach (var deviceGroup in deviceGroups) {
                var variantGroups = deviceGroup.GroupBy(t => t.ControlModeElement.ControlMode.Variant).ToList(); //we are grouping together tasks for each hardware variant (left, right)
                foreach (var variantGroup in variantGroups) {
                    // One segment per device and variant pair. Tasks of the other variant on the
                    // same device therefore land in a separate segment.
                    var segment = new WorkoutSegment(workoutTemplate, new Device(deviceGroup.Key));
                    // Tasks are ordered by series first and by Importance within a series. This
                    // order decides which games ChooseGames reaches first.
                    var variantGroupOrderedTasks = variantGroup.OrderBy(t => t.ControlModeElement.IndexOfSerie).ThenByDescending(t => t.Importance).ToList();
                    segment.Duration = CalculateSegmentDuration(deviceGroup, variantGroup.Key); // here we set segment/machine length basing on the weight of the control modes for this particular device. The more control modes we have for this device the longer segment will be.
                    var segmentTasks = new List<TherapeuticTask>();
                    // Every evaluation in the group is placed at the start of the segment with no
                    // duration, before any game.
                    foreach (var evaluationTask in variantGroupOrderedTasks.Where(t => t.TherapeuticTaskElement.TaskType == TherapeuticTaskTypes.Evaluation)) {
                        segmentTasks.Add(new TherapeuticTask(segment, evaluationTask.TherapeuticTaskElement.Id, evaluationTask.ControlModeElement.ControlMode.Id));
                    }

                    var duration = 0;
                    // The list is re-sorted by series only; OrderBy is stable, so the Importance
                    // order within a series is kept. ChooseGames removes what it picks from this
                    // list, so each round sees only unused games.
                    var remainingTasks = new List<TaskToInclude>(variantGroupOrderedTasks.Where(t => t.TherapeuticTaskElement.TaskType == TherapeuticTaskTypes.Game).ToList().OrderBy(t => t.ControlModeElement.IndexOfSerie)); //we filter only games because evaluations are already there
                    var generationFinished = false;
                    while (!generationFinished) {
                        // Each round returns a batch sized by the physical and cognitive targets.
                        // An empty batch means no games are left, or both targets are below 1.
                        var tasksToChoose = ChooseGames(remainingTasks);
                        if (!tasksToChoose.Any()) {
                            generationFinished = true;
                            break;
                        }

                        foreach (var task in tasksToChoose) {
                            var factor = CalculateTaskDifficultyPercent(task); //so for the more difficult task we will map higher value on hardware
                            var newTask = new TherapeuticTask(segment, task.TherapeuticTaskElement.Id, task.ControlModeElement.ControlMode.Id, _targetTaskDurationInSeconds, factor);
                            segmentTasks.Add(newTask);
                            // Each game is counted at the target task length, regardless of what
                            // the task itself ends up lasting.
                            duration += _targetTaskDurationInSeconds;
                            // Segment.Duration is in minutes, so the cutoff is in seconds.
                            // Example: a 10-minute segment with 60-second tasks stops once 540
                            // seconds are reached, after 9 games, leaving room for one more task
                            // length. The count check caps any segment at 51 tasks.
                            if (segmentTasks.Count > 50 || duration >= (segment.Duration * 60) - _targetTaskDurationInSeconds + DefaultPreplayDurationInSeconds) {
                                generationFinished = true;
                                break;
                            }
                        }
                    }

                    // Reordering happens before pairing and deduplication, so
                    // GenerateFinalTaskList works on the spread-out order.
                    OptimizeTasksOrder(segmentTasks);
                    // GenerateFinalTaskList sets the entries of segmentTasks to null, so only its
                    // returned list is used from here on.
                    var segmentTasksFinal = GenerateFinalTaskList(segmentTasks);

                    foreach (var task in segmentTasksFinal) {
                        // A task whose control mode has a variant other than the segment's group
                        // key is mirrored. Its machine range is swapped if direction is
                        // changeable, and its direction is inverted.
                        if (task.ControlMode.Variant != variantGroup.Key) {
                            var paramMachineRange = task.Parameters.FirstOrDefault(p => p is ParamMachineRange) as ParamMachineRange;
                            if (paramMachineRange != null && paramMachineRange.IsDirectionChangeable) {
                                SwapStartEndInMachineRange(task);
                            }

                            var paramDirection = task.Parameters.FirstOrDefault(p => p is ParamDirection) as ParamDirection;
                            if (paramDirection != null) {
                                // Any value other than "Up", including null, becomes "Up".
                                paramDirection.Value = paramDirection.Value == "Up" ? "Down" : "Up";
                            }
                        }

                        segment.Tasks.Add(task);
                    }

                    workoutTemplate.AddSegment(segment);
                }
            }

            foreach (var segment in workoutTemplate.Segments) {
                // Trimming runs per segment after all segments exist, so it sees each segment's
                // final task list.
                RemoveRepeatedSequencesAtEnd(segment.Tasks);
            }
            // Runs last so the size check covers the trimmed template.
            EnsureWorkoutNotTooLarge(workoutTemplate);
            return workoutTemplate;
        }

        /// <summary>
        /// Generate Workout Template for tests purposes in Workout Generator.
        /// It tries to generate one task per each active control mode presenter.
        /// Don't change this method unless you know what you do.
        /// This is important in recognizing miss matches in dlls for specific hardware.
        /// </summary>
        /// <param name="includeOnlyControlModesWithDebugOnlyFlag"></param>
        /// <returns></returns>
        public WorkoutTemplate GenerateDebugWithAllCMs(bool includeOnlyControlModesWithDebugOnlyFlag = false) {
            // Debug builder: puts every selected control mode of every active task into one
            // segment on _deviceToUse, with no balancing or time budgeting.
            var workoutTemplate = new WorkoutTemplate {Name = _targetWorkoutName};
            var segment = new WorkoutSegment(workoutTemplate, _deviceToUse);

            // Evaluations are added before games, matching the order in Generate.
            foreach (var evaluationPresenter in _therapeuticTaskPresenters.Where(tp => tp.IsActive && tp.TherapeuticTask.TaskType == TherapeuticTaskTypes.Evaluation)) {
                foreach (var pair in evaluationPresenter.TherapeuticTask.ControlModesSelectedForGenerator.OrderBy(p => p.Key.IsSitting)) { //important, sitting first
                    // With the flag set, only pairs marked debugOnly in the task database are
                    // added. IsDebugOnly reloads the database file for each pair.
                    if (!includeOnlyControlModesWithDebugOnlyFlag || IsDebugOnly(pair.Key.Id, evaluationPresenter.TherapeuticTask.Id)) {
                        segment.Tasks.Add(new TherapeuticTask(segment, evaluationPresenter.TherapeuticTask.Id, pair.Key.Id));
                    }
                }
            }

            foreach (var gamePresenter in _therapeuticTaskPresenters.Where(tp => tp.IsActive && tp.TherapeuticTask.TaskType == TherapeuticTaskTypes.Game)) {
                foreach (var pair in gamePresenter.TherapeuticTask.ControlModesSelectedForGenerator.OrderBy(p => p.Key.IsSitting)) {
                    if (!includeOnlyControlModesWithDebugOnlyFlag || IsDebugOnly(pair.Key.Id, gamePresenter.TherapeuticTask.Id)) {
                        // Games get the fixed debug duration; evaluations above get none.
                        segment.Tasks.Add(new TherapeuticTask(segment, gamePresenter.TherapeuticTask.Id, pair.Key.Id, _debugSingleTaskDuration));
                    }
                }
            }

            // The duration grows one step at a time until LoopsCount reaches 2. If the segment
            // type is not Normal, the duration stays as it is.
            while (segment.Type == WorkoutSegment.SegmentTypes.Normal && segment.LoopsCount < 2) { //we want all games to appear at last 2 times in segment, so that evaluation responses automatically occurs
                segment.Duration++;
            }

            workoutTemplate.AddSegment(segment);
            return workoutTemplate;
        }

        /// <summary>
        /// Generate Workout Template for tests purposes in Workout Generator.
        /// It tries to generate one task per each active control mode presenter.
        /// Don't change this method unless you know what you do.
        /// This is important in recognizing miss matches in dlls for specific hardware.
        /// </summary>
        /// <returns></returns>
        public WorkoutTemplate GenerateDebugWithAllTTs() {
            // Debug builder: one segment on _deviceToUse with each game paired to each active
            // control mode it maps to on that device.
            var workoutTemplate = new WorkoutTemplate {Name = _targetWorkoutName};
            var segment = new WorkoutSegment(workoutTemplate, _deviceToUse);

            var controlModePresenters = _controlModePresenters.Where(cm => cm.IsActive).ToList();
            if (controlModePresenters.Any()) {
                foreach (var controlModePresenter in controlModePresenters) {
                    // Games here are not filtered by IsActive, unlike the branch without active
                    // control modes. They are ordered by ascending friendliness.
                    foreach (var gamePresenter in _therapeuticTaskPresenters.Where(tp => tp.TherapeuticTask.TaskType == TherapeuticTaskTypes.Game).OrderBy(t => t.TherapeuticTask.Friendliness)) {
                        // A pair counts only if both the control mode and the mapped device match,
                        // so mappings to other devices are skipped.
                        if (gamePresenter.TherapeuticTask.ControlModesSelectedForGenerator.Any(pair => (pair.Key.Id == controlModePresenter.ControlMode.Id && pair.Value.Id == _deviceToUse.Id))) {
                            segment.Tasks.Add(new TherapeuticTask(segment, gamePresenter.TherapeuticTask.Id, controlModePresenter.ControlMode.Id, _debugSingleTaskDuration));
                        }
                    }
                }
            }
            else {
                foreach (var gamePresenter in _therapeuticTaskPresenters.Where(tp => tp.TherapeuticTask.TaskType == TherapeuticTaskTypes.Game && tp.IsActive).OrderBy(t => t.TherapeuticTask.Friendliness)) {
                    // Without active control modes, every active game is added with control-mode
                    // Id 0.
                    segment.Tasks.Add(new TherapeuticTask(segment, gamePresenter.TherapeuticTask.Id, 0, _debugSingleTaskDuration));
                }
            }

            // Same step-by-step growth as in GenerateDebugWithAllCMs, until the segment loops at
            // least twice.
            while (segment.Type == WorkoutSegment.SegmentTypes.Normal && segment.LoopsCount < 2) {
                segment.Duration++;
            }

            workoutTemplate.AddSegment(segment);
            return workoutTemplate;
        }

        /// <summary>
        /// Builds _orderedControlModes. Each active presenter gives Weight copies, numbered 0 to
        /// Weight-1 and holding its compatible games. The copies are ranked by importance, and the
        /// ranked list is repeated in rounds, each round passing its number as the fourth
        /// constructor argument, until the required length is reached.
        /// </summary>
        private void GenerateOrderedControlModes() {
            var presenters = new List<ControlModeElement>();
            foreach (var presenter in _controlModePresenters.Where(e => e.IsActive)) {
                var tasks = GetCompatibleTasks(presenter.ControlMode);

                // A weight of 0 or less adds no copies, so that control mode never appears.
                for (var i = 0; i < presenter.Weight; i++) {
                    presenters.Add(new ControlModeElement(this, presenter.ControlMode, tasks, 0, i));
                }
            }

            var orderedPresenters = presenters.OrderByDescending(e => e.Importance).ToList();

            var orderedPresentersFinalList = new List<ControlModeElement>();
            var currentOccurrenceNumber = 0;
            // Example: 30 minutes with 60-second tasks needs 30 slots, doubled to 60. If more
            // ranked copies exist than that, the list length becomes the copy count so that each
            // copy appears at least once.
            var requiredListLength = Math.Max(((_targetDuration * 60) / _targetTaskDurationInSeconds) * 2,
                orderedPresenters.Count); //list needs to be longer, because it is used to generate both types of tasks, in some segment we can use everything but evaluations, in some segments we use control modes only for evaluations

            // The Any check stops the loop when no presenter is active; otherwise the list would
            // never grow.
            while (orderedPresentersFinalList.Count < requiredListLength && orderedPresenters.Any()) {
                foreach (var presenter in orderedPresenters) {
                    orderedPresentersFinalList.Add(new ControlModeElement(this, presenter.ControlMode, presenter.CompatibleTasks, currentOccurrenceNumber, presenter.IndexOfOccurance));
                    // The limit can be hit in the middle of a round, so the last round may include
                    // only the top-ranked copies.
                    if (orderedPresentersFinalList.Count >= requiredListLength) {
                        break;
                    }
                }
                currentOccurrenceNumber++;
            }

            _orderedControlModes.Clear();
            _orderedControlModes.AddRange(orderedPresentersFinalList);
        }

        /// <summary>
        /// Returns the active games that map to this control-mode Id on any device and whose
        /// friendliness is at least the given minimum. They are ordered most friendly first;
        /// OrderByDescending is stable, so ties keep presenter order.
        /// </summary>
        private List<TherapeuticTaskElement> GetCompatibleTasks(ControlMode controlMode, int minimalFriendlinessRequired = 0) {
            //little bit artificial ordering which is used as secondary order when the rest is the same on second/third level
            return _therapeuticTaskPresenters.Where(tp => tp.IsActive && tp.TherapeuticTask.TaskType == TherapeuticTaskTypes.Game && tp.TherapeuticTask.Friendliness >= minimalFriendlinessRequired && tp.TherapeuticTask.ControlModesSelectedForGenerator.Any(cm => (cm.Key.Id == controlMode.Id))).
                ToList().Select(tp => tp.TherapeuticTask).OrderByDescending(t => t.Friendliness).ToList();
        }

        /// <summary>
        /// Picks the game for one ranked entry. It first considers only games with friendliness of
        /// at least 60, then reuses a sibling's choice if there is one, and otherwise takes the
        /// least-used game, breaking ties by score. It returns null if no game qualifies.
        /// </summary>
        private TherapeuticTaskElement GenerateTherapeuticTask(ControlModeElement controlModeElement, bool shouldBeCognitive) {
            var controlMode = controlModeElement.ControlMode;
            List<TherapeuticTaskElement> tasks = GetCompatibleTasks(controlMode, 60);

            var count = tasks.Count;
            // With zero candidates this returns null and the caller skips the entry. With exactly
            // one candidate it is returned without checking usage.
            if (count <= 1) {
                return tasks.FirstOrDefault();
            }

            //if the control mode has some similar sibling, try to assign tasks to the both of them from the beginning, this will make server workout have more sense, because most probably 2 similar tasks will be directly after each other
            if (controlMode.GroupId != null && controlMode.Id.ToString() != controlMode.GroupId) { //to prevent this to run always which is not needed
                // A sibling must share the group, series index and variant, map to _deviceToUse,
                // and be a different control mode. The most recent one found hands over its task.
                var siblingWithSameTask = _tasksToInclude.LastOrDefault(t => t.ControlModeElement.ControlMode.GroupId == controlMode.GroupId && t.ControlModeElement.IndexOfSerie == controlModeElement.IndexOfSerie && t.ControlModeElement.ControlMode.Variant == controlModeElement.ControlMode.Variant
                                                                             && t.Device.Id == _deviceToUse.Id && t.ControlModeElement.ControlMode.Id != controlModeElement.ControlMode.Id);
                if (siblingWithSameTask != null) {
                    return siblingWithSameTask.TherapeuticTaskElement;
                }
            }

            var usages = new Dictionary<TherapeuticTaskElement, int>();
            foreach (var task in tasks) {
                // Every candidate came from GetCompatibleTasks for this control-mode Id, so a
                // mapping is found and mapping.Value is the device this game uses for it.
                var mapping = task.ControlModesSelectedForGenerator.FirstOrDefault(m => m.Key.Id == controlModeElement.ControlMode.Id);
                // Usage counts earlier picks of the same game on the same device and variant only.
                var usage = _tasksToInclude.Count(t => t.TherapeuticTaskElement.Id == task.Id && t.Device.Id == mapping.Value.Id && t.ControlModeElement.ControlMode.Variant == controlModeElement.ControlMode.Variant); //for left hand no need to count right tasks
                usages.Add(task, usage);
            }

            var minUsage = usages.Min(u => u.Value);

            // Among the least-used games, the highest generator score wins. Equal scores keep the
            // friendliness order, because OrderByDescending is stable.
            return usages.Where(u => u.Value == minUsage).Select(u => u.Key).OrderByDescending(t => t.GetTotalScoreForGenerator(controlMode, shouldBeCognitive, _targetPhysicalDifficultyForWorkout, _targetCognitiveDifficultyForWorkout)).FirstOrDefault();
        }

        private void GenerateTasksForControlModes() {
            // Target share of cognitive games, in percent. Example: cognitive 2 and physical 3
            // give 2*100/5 = 40. The sum of the two targets is the divisor.
            int percentOfCognition = _targetCognitiveDifficultyForWorkout * 100 / (_targetCognitiveDifficultyForWorkout + _targetPhysicalDifficultyForWorkout);

            foreach (var controlModeElement in _orderedControlModes) {
                // Running share of included games with CognitiveDifficulty above 1. Example: 1 of
                // 5 is 20%, which is below 40, so the next pick should be cognitive.
                var percentOfCognitionInGeneratedTasks = _tasksToInclude.Any() ? _tasksToInclude.Count(t => t.TherapeuticTaskElement.CognitiveDifficulty > 1) * 100 / _tasksToInclude.Count : 0;
                bool shouldBeCognitive = percentOfCognitionInGeneratedTasks < percentOfCognition;
                var task = GenerateTherapeuticTask(controlModeElement, shouldBeCognitive);
                // Entries with no qualifying game are dropped, so the included list can be shorter
                // than _orderedControlModes.
                if (task != null) {
                    _tasksToInclude.Add(new TaskToInclude(this, controlModeElement, task));
                }
            }
        }

        /// <summary>
        /// Takes one batch from orderedGames. Up to the physical target it picks non-cognitive
        /// games, and up to the cognitive target it picks cognitive ones. The picks are removed
        /// from the caller's list, so repeated calls use up the games.
        /// </summary>
        private List<TaskToInclude> ChooseGames(List<TaskToInclude> orderedGames) {
            var result = new List<TaskToInclude>();
            var cognitiveTasks = orderedGames.Where(t=>t.TherapeuticTaskElement.CognitiveDifficulty>1).ToList();
            var noncognitiveTasks = orderedGames.Where(t=>t.TherapeuticTaskElement.CognitiveDifficulty<=1).ToList();

            var physical = _targetPhysicalDifficultyForWorkout;
            while (physical >= 1) {
                // GroupBy keeps the order in which each difficulty first appears, so each pass
                // takes the first remaining game of each difficulty in that order. Example: target
                // 3 with difficulties 2, 2, 1 in one series gives one 2 and the 1 in the first
                // pass, then the other 2 in the second.
                var tasks = noncognitiveTasks.OrderBy(t => t.ControlModeElement.IndexOfSerie).ThenByDescending(t => t.ControlModeElement.ControlMode.Difficulty).GroupBy(t => t.ControlModeElement.ControlMode.Difficulty);  ////at first we want to pick simpler control mode and move to more complex tasks
                // Stops when no non-cognitive games remain, even if the target is not used up.
                if (!tasks.Any()) {
                    break;
                }
                foreach (var taskGroup in tasks) {
                    var task = taskGroup.FirstOrDefault();
                    if (task != null) {
                        result.Add(task);
                        noncognitiveTasks.Remove(task);
                        physical--;
                        if (physical == 0) {
                            break;
                        }
                    }
                }
            }

            var cognitive = _targetCognitiveDifficultyForWorkout;
            while (cognitive >= 1) {
                // Same pass structure as the physical loop, grouped by the task's cognitive
                // difficulty instead of the control mode's.
                var tasks = cognitiveTasks.OrderBy(t => t.ControlModeElement.IndexOfSerie).ThenByDescending(t => t.TherapeuticTaskElement.CognitiveDifficulty).GroupBy(t => t.TherapeuticTaskElement.CognitiveDifficulty);  ////at first we want to pick simpler TT and move to more complex tasks

                if (!tasks.Any()) {
                    break;
                }
                foreach (var taskGroup in tasks) {
                    var task = taskGroup.FirstOrDefault();
                    if (task != null) {
                        result.Add(task);
                        cognitiveTasks.Remove(task);
                        cognitive--;
                        if (cognitive == 0) {
                            break;
                        }
                    }
                }
            }

            // Removing from the caller's list makes later rounds in Generate start from the
            // leftover games.
            foreach (var task in result) {
                orderedGames.Remove(task);
            }

            return result;
        }

        /// <summary>
        /// Scaling factor for a game's hardware range, based on how far its difficulty falls below
        /// the matching workout target. Cognitive games are measured against the cognitive target;
        /// all others against the physical target using the control mode's difficulty. Each target
        /// is a divisor.
        /// </summary>
        private int CalculateTaskDifficultyPercent(TaskToInclude task) {
            if (task.TherapeuticTaskElement.CognitiveDifficulty > 1) {
                // Example: cognitive target 4 and task difficulty 2 give (4-2)*100/4 = 50.
                return (_targetCognitiveDifficultyForWorkout - task.TherapeuticTaskElement.CognitiveDifficulty) * 100 / _targetCognitiveDifficultyForWorkout;
            }

            var physicalDifficulty = task.ControlModeElement.ControlMode.Difficulty;
            // Example: physical target 5 and difficulty 2 give 60. A difficulty above the target
            // gives a negative value: 5 and 8 give -60.
            return (_targetPhysicalDifficultyForWorkout - physicalDifficulty) * 100 / _targetPhysicalDifficultyForWorkout;
        }

        /// <summary>
        /// Adds one included entry per active evaluation and selected control mode, when an active
        /// presenter has the same control-mode Id and variant. All entries of one evaluation share
        /// one element built for _deviceToUse.
        /// </summary>
        private void GenerateEvaluations() {
            foreach (var evaluationPresenter in _therapeuticTaskPresenters.Where(tp => tp.IsActive && tp.TherapeuticTask.TaskType == TherapeuticTaskTypes.Evaluation)) {
                var evaluation = new TherapeuticTaskElement(evaluationPresenter.TherapeuticTask.Id, _deviceToUse);
                foreach (var pair in evaluationPresenter.TherapeuticTask.ControlModesSelectedForGenerator) {
                    var controlMode = pair.Key;
                    if (_controlModePresenters.Where(c => c.IsActive).Any(c => (c.ControlMode.Id == controlMode.Id && c.ControlMode.Variant == controlMode.Variant))) {
                        // The entry is built with zeros for both indexes, so evaluations sort into
                        // the first series in Generate.
                        _tasksToInclude.Add(new TaskToInclude(this, new ControlModeElement(this, controlMode, GetCompatibleTasks(controlMode), 0, 0), evaluation));
                    }
                }
            }
        }

        private void RemoveRepeatedSequencesAtEnd(List<TherapeuticTask> tasks) {
            // Repeats until a pass removes nothing, because removing one repeated tail can expose
            // another.
            while (RemoveRepeatedSequenceAtEnd(tasks) > 0) {
            }
        }

        /// <summary>
        /// Finds the last task whose Config equals that of the first task but is a different
        /// instance. If every task after it repeats the tasks after the first one, that tail is
        /// removed. Example: A B A B A B becomes A B A B, then A B. It returns the number removed,
        /// or 0 when nothing was removed or the list is empty.
        /// </summary>
        private int RemoveRepeatedSequenceAtEnd(List<TherapeuticTask> tasks) {
            var firstTask = tasks.FirstOrDefault();
            if (firstTask == null) {
                return 0;
            }

            var lastTask = tasks.LastOrDefault(t => t.Config == firstTask.Config && t.InstanceId != firstTask.InstanceId);
            if (lastTask == null) {
                return 0;
            }

            var firstIndex = tasks.IndexOf(lastTask);
            var sequenceMatches = true;
            var firstOffset = 1;
            // The tail is compared item by item with the tasks that follow the head, starting at
            // index 1. An empty tail matches, so a duplicate of the first task at the end is
            // always removed.
            for (var i = firstIndex + 1; i < tasks.Count; i++) {
                if (tasks[i].Config != tasks[firstOffset].Config) {
                    sequenceMatches = false;
                    break;
                }
                firstOffset++;
            }

            if (sequenceMatches) {
                var removeCount = tasks.Count - firstIndex;
                tasks.RemoveRange(firstIndex, removeCount);
                return removeCount;
            }

            return 0;
        }

        /// <summary>
        /// Moves tasks whose control modes share a group id into adjacent pairs placed after all
        /// unpaired tasks, then drops a task that repeats the previous one's Id and ControlModeId.
        /// Example: X, L1, Y, L2 with L1 and L2 grouped gives X, Y, L1, L2. Every entry of the
        /// input list is set to null.
        /// </summary>
        private List<TherapeuticTask> GenerateFinalTaskList(List<TherapeuticTask> list) {
            var tmpList = new List<TherapeuticTask>();
            var pairedTasksList = new List<TherapeuticTask>();
            for (int i = 0; i < list.Count; i++) {
                if (list[i] != null) {
                    if (string.IsNullOrEmpty(list[i].ControlMode.GroupId)) {
                        tmpList.Add(list[i]);
                    }
                    else {
                        // Earlier entries are already null, so this finds the first later task
                        // with the same group and a different control mode.
                        var pairTask = list.FirstOrDefault(e => e?.ControlMode?.GroupId == list[i].ControlMode?.GroupId && e?.ControlModeId != list[i].ControlModeId);
                        if (pairTask != null) {
                            pairedTasksList.Add(list[i]);
                            var nextIndex = list.IndexOf(pairTask);
                            pairedTasksList.Add(pairTask);
                            // Nulling the partner stops it from being processed again as its own
                            // item.
                            list[nextIndex] = null;
                        }
                        else {
                            tmpList.Add(list[i]);
                        }
                    }

                    list[i] = null;
                }
            }

            foreach (var task in pairedTasksList) {
                tmpList.Add(task);
            }

            var finalTasksList = new List<TherapeuticTask>();
            TherapeuticTask previousTaskInstance = null; //this protect us against adding the same task instance or similar adjacently
            foreach (var task in tmpList) {
                // Only adjacent repeats are removed; the same task and control mode can still
                // appear later in the list.
                if (task.Id != previousTaskInstance?.Id || task.ControlModeId != previousTaskInstance.ControlModeId) {
                    finalTasksList.Add(task);
                    previousTaskInstance = task;
                }
            }

            return finalTasksList;
        }

        /// <summary>
        /// Works forward through the list. When a task repeats the previous control mode, or
        /// repeats the previous task without a shared evaluation counterpart id, the next task that
        /// differs from it in both Id and control mode is moved into its place. Example: A/cm1,
        /// A/cm1, B/cm2, C becomes A/cm1, B/cm2, A/cm1, C. The last position is never checked or
        /// used as a source.
        /// </summary>
        private void OptimizeTasksOrder(List<TherapeuticTask> tasks) {
            for (var i = 1; i < tasks.Count - 1; i++) {
                if (tasks[i].ControlMode.Id == tasks[i - 1].ControlMode.Id || (tasks[i].Id == tasks[i - 1].Id && (string.IsNullOrEmpty(tasks[i].ControlMode.CounterpartForEvaluationId) || tasks[i].ControlMode.CounterpartForEvaluationId != tasks[i - 1].ControlMode.CounterpartForEvaluationId))) {
                    for (var j = i + 1; j < tasks.Count - 1; j++) {
                        if (tasks[j].Id != tasks[i].Id && tasks[j].ControlMode.Id != tasks[i].ControlMode.Id) {
                            var item = tasks[j];
                            tasks.RemoveAt(j);
                            tasks.Insert(i, item);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives a device and variant group a share of the target duration in minutes, in
        /// proportion to the weights of its distinct control modes against the weights of all
        /// presenters. Example: 30 minutes with weight 2 out of 6 gives 10. The result is
        /// truncated, and it is the full target when the total weight is 0.
        /// </summary>
        private int CalculateSegmentDuration(IGrouping<HardwareType, TaskToInclude> deviceGroup, Variants variant) { //the main idea is that the more tasks we have to include, the longer we will set segment lenght for particular hardware type
            int sumOfWeights = _controlModePresenters.Sum(e => e.Weight);
            int currentWeight = 0;
            foreach (var group in deviceGroup.GroupBy(t => t.ControlModeElement.ControlMode.Id)) {
                // A control mode counts only if a presenter has it in this variant, so the same Id
                // in the other variant adds nothing here.
                var cm = _controlModePresenters.FirstOrDefault(c => c.ControlMode.Id == group.Key && c.ControlMode.Variant == variant);
                if (cm != null) {
                    currentWeight += cm.Weight;
                }
            }

            return sumOfWeights > 0 ? (_targetDuration * currentWeight) / sumOfWeights : _targetDuration;
        }

        private void EnsureWorkoutNotTooLarge(WorkoutTemplate workout) {
            // Measured once. Later removals subtract each task's own estimated size instead of
            // serializing the whole workout again.
            var workoutString = workout.Serialize();
            var remainder = GetStringSize(workoutString) - MaxEntitySize;

            while (remainder > 0) {
                // Always trims the end of the normal segment that currently has the most tasks.
                // Example: 1000 bytes over removes last tasks until their estimated sizes sum to
                // 1000 or more.
                var segment = workout.Segments.Where(s => s.Type == WorkoutSegment.SegmentTypes.Normal).OrderByDescending(s => s.Tasks.Count).FirstOrDefault();
                var lastTask = segment?.Tasks.LastOrDefault();
                // Stops when no normal segment has any task left, even if the size is still over
                // the limit.
                if (lastTask == null) {
                    break;
                }
                var lastTaskSize = GetStringSize(lastTask.Serialize().ToString());
                segment.Tasks.Remove(lastTask);
                remainder -= lastTaskSize;
            }
        }

        private int GetStringSize(string text) {
            // Calculate the number of bytes a string would be in UTF-16, as SQL Server assumes (though the actual encoding depends on what you serialize it as: could be ASCII, it could actually be utf8mb4)
            return (text.Length * 2) + 4; //+4 for the headers, which stays the same no matter what the data is
        }

        /// <summary>
        /// Reads the task database file on every call. It returns true only when the task's control
        /// mode has a child under Hardware named by _deviceToUse's hardware id and that child has a
        /// debugOnly attribute of any value. The explicit int cast throws for a TherapeuticTask
        /// element without an id attribute.
        /// </summary>
        private bool IsDebugOnly(int cmId, int therapeuticTaskId) {
            bool result = false; 
            var taskDoc = XDocument.Load(PathProvider.TherapeuticTasksDatabasePath);
            var task = taskDoc.Descendants("TherapeuticTask").FirstOrDefault(e => (int) e.Attribute("id") == therapeuticTaskId);
            if (task != null) {
                var controlMode = TherapeuticTasksDatabaseHelper.GetControlModeFromTask(task, cmId);

                if (controlMode != null) {
                    var hardwareElement = controlMode.Element("Hardware");
                    if (hardwareElement != null && _deviceToUse != null) {
                        var deviceElement = hardwareElement.Element(_deviceToUse.DeviceHardwareID);
                        if (deviceElement?.Attribute("debugOnly") != null) {
                            result = true;
                        }
                    }
                }
            }

            return result;
            
        }

        /// <summary>
        /// Mirrors a task's machine range for the opposite variant, and flips the direction flag
        /// first. Evaluations keep or move their start angle depending on hardware and always end
        /// at the maximum. Games swap the start and end angles, move the start to the hardware
        /// minimum if needed, and swap the effective angles.
        /// </summary>
        private void SwapStartEndInMachineRange(TherapeuticTask task) { 
            var paramMachineRange = task.Parameters.FirstOrDefault(p => p is ParamMachineRange) as ParamMachineRange;
            if (paramMachineRange == null) {
                return;
            }

            paramMachineRange.IsWorkingFromLowerToBiggerAngle = !paramMachineRange.IsWorkingFromLowerToBiggerAngle;
            var effectiveStartAngleOrg = paramMachineRange.EffectiveStartAngle;
            var effectiveEndAngleOrg = paramMachineRange.EffectiveEndAngle;
            var startAngleOrg = paramMachineRange.StartAngle;
            var endAngleOrg = paramMachineRange.EndAngle;

            if (task.TaskType == TherapeuticTaskTypes.Evaluation) {
                // For these angle hardware types, the evaluation starts where it used to end and
                // sweeps up to the maximum end angle.
                if (task.HardwareType == HardwareType.VectisAngle_Left || task.HardwareType == HardwareType.VectisAngle_Right ||
                    task.HardwareType == HardwareType.VectisV2Angle_Left || task.HardwareType == HardwareType.VectisV2Angle_Right ||
                    task.HardwareType == HardwareType.VectisLegsAngle_Left || task.HardwareType == HardwareType.VectisLegsAngle_Right) {
                    paramMachineRange.EndAngle = paramMachineRange.MaximumEndAngle;
                    paramMachineRange.StartAngle = endAngleOrg;
                    paramMachineRange.EffectiveStartAngle = effectiveEndAngleOrg;
                    paramMachineRange.EffectiveEndAngle = paramMachineRange.EndAngle;
                }
                else {
                    // Other evaluations keep their start and only extend the end to the maximum.
                    paramMachineRange.EndAngle = paramMachineRange.MaximumEndAngle;
                    paramMachineRange.StartAngle = startAngleOrg;
                    paramMachineRange.EffectiveStartAngle = effectiveStartAngleOrg;
                    paramMachineRange.EffectiveEndAngle = paramMachineRange.EndAngle;
                }
                return;
            }


            // Only games reach here, so GetMinimumStartAngle, which throws for unlisted hardware,
            // is called only for games.
            paramMachineRange.EndAngle = startAngleOrg;
            paramMachineRange.StartAngle = endAngleOrg;
            // Uses the flipped direction. Example: a frontal-plane task that now ascends has a
            // minimum of -20, so a swapped start of -30 becomes -20.
            var minStartAngle = GetMinimumStartAngle(task.HardwareType, paramMachineRange.IsWorkingFromLowerToBiggerAngle);
            if (paramMachineRange.IsWorkingFromLowerToBiggerAngle && minStartAngle > paramMachineRange.StartAngle) {
                paramMachineRange.StartAngle = minStartAngle;
            }
            else if (!paramMachineRange.IsWorkingFromLowerToBiggerAngle && minStartAngle < paramMachineRange.StartAngle) {
                paramMachineRange.StartAngle = minStartAngle;
            }
            paramMachineRange.EffectiveStartAngle = effectiveEndAngleOrg;
            paramMachineRange.EffectiveEndAngle = effectiveStartAngleOrg;
        }

        /// <summary> 
        /// The parameter minimum angle has to be set for all the therapies because of a malfunction in the firmware of the module.
        /// The minimum value has to be set not too close to the hardware limitation of the module in order to avoid error code from Servo
        /// </summary>
        /// <param name="type"></param>
        /// <param name="isAscending"></param>
        /// <returns></returns>
        private int GetMinimumStartAngle(HardwareType type, bool isAscending) {
            // Each pair gives the descending limit first and the ascending limit second. The one
            // type that ignores direction returns 0.
            switch (type) {
                case HardwareType.Cubito_FrontalPlaneLeft:
                case HardwareType.Cubito_FrontalPlaneRight:
                    return !isAscending ? 40 : -20;

                case HardwareType.Cubito_RollLeft:
                case HardwareType.Cubito_RollRight:
                    return !isAscending ? 70 : -90;

                case HardwareType.Cubito_SagittalPlaneLeft:
                case HardwareType.Cubito_SagittalPlaneRight:
                    return !isAscending ? 40 : -40;

                case HardwareType.VectisMini_Left:
                case HardwareType.VectisMini_Right:
                case HardwareType.VectisMiniV2Angle_Left:
                case HardwareType.VectisMiniV2Angle_Right:
                    return !isAscending ? 60 : -60;

                case HardwareType.VectisAngle_Left:
                case HardwareType.VectisAngle_Right:
                case HardwareType.VectisV2Angle_Left:
                case HardwareType.VectisV2Angle_Right:
                    return !isAscending ? 180 : 0;

                case HardwareType.VectisLegsAngle_Left:
                case HardwareType.VectisLegsAngle_Right:
                    return !isAscending ? 60 : 0;

                case HardwareType.JupiterAngle:
                    return !isAscending ? 90 : 0;

                case HardwareType.VentriAngle:
                    return 0;

                case HardwareType.ManualexProAngle_FingerFlexionExtension:
                case HardwareType.ManualexProAngle_FlexionExtension_Left:
                case HardwareType.ManualexProAngle_FlexionExtension_Right:
                case HardwareType.ManualexProAngle_FlexionExtensionStick:
                case HardwareType.ManualexProAngle_GripScissors:
                case HardwareType.ManualexProAngle_GripStraight:
                case HardwareType.ManualexProAngle_Jar:
                case HardwareType.ManualexProAngle_PronationSupination_Left:
                case HardwareType.ManualexProAngle_PronationSupination_Right:
                case HardwareType.ManualexProAngle_RadialUlnarDeviation:
                case HardwareType.ManualexProAngle_Thumb:
                    return !isAscending ? 90 : -90;

                default:
                    throw new Exception("Unhandled hardware type");
            }
        }
    }
}
