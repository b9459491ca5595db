/*
 * Tracks the most recent parameter change on a therapeutic task and decides whether other tasks in
 * the same segment could take the same change. Update stores the change. UpdateUnificationAction
 * then runs CheckWhichTasksInSegmentCouldBeUnified and sends a string message through the
 * MvvmLight Messenger to show or hide the unify button. The stored change in
 * _lastParameterChangeArgs is shared state: GetQuestionForUser, GetCurrentParameterNameId and
 * GetCurrentParameter dereference it, so a change must be stored before they are called.
 * ClearUnificationAction resets that state and hides the button.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Helpers.Utility;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.Models
{
    public class TherapeuticTaskParameterUnificationActionModel
    {
        #region Fields

        /// <summary>
        /// Null means no pending unification; IsEmpty reports this, and
        /// CheckWhichTasksInSegmentCouldBeUnified returns an empty list in that state.
        /// </summary>
        private TherapeuticTaskParameterHasChangedEventArgs _lastParameterChangeArgs;

        #endregion

        #region Constructors & initialization
        public TherapeuticTaskParameterUnificationActionModel()
        {
            //Empty Constructor for design view
        }
        #endregion

        public static void CallForHidingUnifyButton()
        {
            Messenger.Default.Send("HideParameterUnificationPossibleButton");
        }

        private static void CallForShowingUnifyButton()
        {
            Messenger.Default.Send("ShowParameterUnificationPossibleButton");
        }

        /// <summary>
        /// Builds the dialog text from localized keys: the question, a blank line, the localized
        /// name of the changed parameter and the number of tasks that would change.
        /// </summary>
        public string GetQuestionForUser(IDialogService dialogService, int amountOfTasks)
        {
            string text = dialogService.GetText("doYouWantToUnifyParameter");
            text += "\n";
            text += "\n" + dialogService.GetText("parameterToChange") + ": " + dialogService.GetText(GetCurrentParameterNameId());
            text += $"\n{dialogService.GetText("amountOfTherapeuticTaskToChange")}: {amountOfTasks}";
            return text;
        }

        public string GetCurrentParameterNameId()
        {
            return _lastParameterChangeArgs.CurrentParamPreset.NameId;
        }

        public IParam GetCurrentParameter()
        {
            return _lastParameterChangeArgs.CurrentParamPreset.Clone();
        }

        #region Updating changes tracking

        /// <summary>
        /// Changes whose source is Parameter leave the pending unification in place; a change from
        /// any other source clears it and hides the button.
        /// </summary>
        public void ClearUnificationActionOnNotSupportedChange(object sender, EventArgs<(string parameterName, TherapeuticTaskFactory.ChangeSources source)> e)
        {
            if (e.Value.source == TherapeuticTaskFactory.ChangeSources.Parameter)
            { return; }

            ClearUnificationAction();
        }

        public void ClearUnificationAction()
        {
            _lastParameterChangeArgs = null;
            CallForHidingUnifyButton();
        }


        public void UpdateUnificationAction(TherapeuticTaskParameterHasChangedEventArgs e, List<TherapeuticTaskFactory> ttfsInSegment)
        {
            var tasksInSegment = ttfsInSegment.Select(ttf => ttf.TherapeuticTask).ToList();
            UpdateUnificationAction(e, tasksInSegment);
        }
        /// <summary>
        /// The order matters: the new change is stored first, so the check that follows compares
        /// the segment against it.
        /// </summary>
        public void UpdateUnificationAction(TherapeuticTaskParameterHasChangedEventArgs e, List<TherapeuticTask> tasksInSegment)
        {
            Update(e);
            UpdateUnificationAction(tasksInSegment);
        }

        public void Update(TherapeuticTaskParameterHasChangedEventArgs e)
        {
            _lastParameterChangeArgs = e;
        }

        public void UpdateUnificationAction(List<TherapeuticTask> tasksInSegment)
        {
            bool IsThereAnyTaskToUnify(List<TherapeuticTask> tasks)
            {
                var comp = CheckWhichTasksInSegmentCouldBeUnified(tasks);
                return comp.Any();
            }

            // On an exception the state is cleared and the button hidden before rethrowing, so the
            // button is not left visible for a change that could not be checked.
            try
            {
                if (IsThereAnyTaskToUnify(tasksInSegment))
                {
                    CallForShowingUnifyButton();
                }
                else
                {
                    ClearUnificationAction();
                }
            }
            catch (Exception)
            {
                ClearUnificationAction();
                throw;
            }

        }
        #endregion


        public List<TherapeuticTaskShortInfo> CheckWhichTasksInSegmentCouldBeUnified(List<TherapeuticTaskFactory> ttfsInSegment)
        {
            var tasksInSegment = ttfsInSegment.Select(ttf => ttf.TherapeuticTask).ToList();
            return CheckWhichTasksInSegmentCouldBeUnified(tasksInSegment);
        }
        public List<TherapeuticTaskShortInfo> CheckWhichTasksInSegmentCouldBeUnified(List<TherapeuticTask> tasksInSegment)
        {
            if (IsEmpty())
            {
                return new List<TherapeuticTaskShortInfo>();
            }

            // Only tasks whose MakeCompatibleWithDatabase returns true are considered; each one is
            // snapshotted with cloned parameters.
            var tasks = tasksInSegment
                .Where(t => t.MakeCompatibleWithDatabase())
                .Select(tt => new TherapeuticTaskShortInfo(tt))
                .ToList();

            //checking if the changing task itself still exist (could be removed to make room for new task after changing the parameter)
            var changingTask = tasks.SingleOrDefault(task => task.InstanceId == _lastParameterChangeArgs.TherapeuticTaskInstanceId);
            // SingleOrDefault throws if two tasks share the changing task's instance ID.
            if (changingTask == null) //No task to change, then no unification is possible anymore
            {
                return new List<TherapeuticTaskShortInfo>();
            }

            // The changing task is removed, so it is never offered as a target for its own change.
            tasks.Remove(changingTask);
            return tasks.Where(task => task.CanTaskBeUnified(_lastParameterChangeArgs)).ToList();
        }

        public bool IsEmpty()
        {
            return _lastParameterChangeArgs == null;
        }

        /// <summary>
        /// Snapshot of a task's config, control mode, instance ID and cloned parameters, used to
        /// compare tasks against a stored change.
        /// </summary>
        public class TherapeuticTaskShortInfo
        {
            public string Config { get; }
            public int ControlModeId { get; }
            public Guid InstanceId { get; }
            public List<IParam> Parameters { get; }

            public TherapeuticTaskShortInfo(TherapeuticTask task)
            {
                Config = task.Config;
                ControlModeId = task.ControlModeId;
                InstanceId = task.InstanceId;
                Parameters = task.Parameters.Select(param => param.Clone()).ToList();
            }
            public bool Match(TherapeuticTaskFactory ttf)
            {
                return Match(ttf.TherapeuticTask);
            }
            /// <summary>
            /// Both the instance ID and the config must match, so the same instance after a config
            /// change no longer matches.
            /// </summary>
            public bool Match(TherapeuticTask task)
            {
                return InstanceId == task.InstanceId
                    && Config == task.Config;
            }
            /// <summary>
            /// True when this task holds a parameter with the same Id that IsParamEqual judges
            /// equal, for example the same value the changing task had before its change.
            /// </summary>
            public bool Contains(IParam referenceParam)
            {
                return Parameters.Any(param => param.Id == referenceParam.Id && param.IsParamEqual(referenceParam));
            }

            /// <summary>
            /// Decides by the changing task's previous config and previous parameter. A task with
            /// that same config always qualifies. Otherwise, a parameter unifiable across the
            /// segment only needs an equal parameter in this task. A parameter unifiable only
            /// between matching control modes also needs this task's ControlModeId to equal the
            /// changing task's. Any other parameter never qualifies.
            /// </summary>
            public bool CanTaskBeUnified(TherapeuticTaskParameterHasChangedEventArgs args)
            {
                if (Config == args.TherapeuticTaskPreviousConfig) //Task not changed its config
                { 
                    return true; 
                }
                var changedParamPreset = args.PreviousParamPreset;

                if(BaseParam.IsParameterOkToUnifyInTTsInSegment(changedParamPreset)) //based on parameter current checking parameter upon TT's CM is unnecessary
                {
                    return Contains(changedParamPreset);
                }
                if(BaseParam.IsParameterOkToUnifyInTTsInSegmentWhenTTsMatchCMs(changedParamPreset)) 
                {
                    return ControlModeId == args.TherapeuticTaskControlModeId && Contains(changedParamPreset);
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Captures the changing task's config, control mode and instance ID at the moment of the
    /// change, and clones both presets so that later edits to the originals do not alter the stored
    /// change.
    /// </summary>
    public class TherapeuticTaskParameterHasChangedEventArgs : EventArgs
    {
        #region Properties
        public string TherapeuticTaskPreviousConfig { get; }
        public int TherapeuticTaskControlModeId { get; }

        public Guid TherapeuticTaskInstanceId { get; }
        public IParam PreviousParamPreset { get; }

        public IParam CurrentParamPreset { get; private set; }
        #endregion
        public TherapeuticTaskParameterHasChangedEventArgs(TherapeuticTask changingTask, IParam changingParamPreset, IParam newParamPreset)
        {
            TherapeuticTaskPreviousConfig = changingTask.Config;
            TherapeuticTaskControlModeId = changingTask.ControlModeId;
            TherapeuticTaskInstanceId = changingTask.InstanceId;
            PreviousParamPreset = changingParamPreset.Clone();
            CurrentParamPreset = newParamPreset.Clone();
        }

        /// <summary>
        /// Only the current preset is replaced; the previous preset and the captured task data stay
        /// as they were.
        /// </summary>
        public void ChangeCurrentParam(IParam newPreset)
        {
            CurrentParamPreset = newPreset.Clone();
        }

    }
}
