/*
 * Extends WorkoutSegmentTTF with what a workout-template editor needs: whether a task can be
 * removed, cloned or moved, and which target positions to offer when moving it within its segment.
 * The caller passes the segment size and the task's current position through
 * UpdateMoveTaskProperties. Because PossiblePositions and IsMoveable are computed from the segment
 * size, changing it raises change notifications for both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;


namespace Evvanor.VR.ViewModel.Helpers
{
    public class WorkoutTemplateTTF : WorkoutSegmentTTF
    {
        #region Properties

        // dependent variable
        IDialogService dialogService;

        // values injected/used while moving tasks in segment
        private int _numberOfTasksInSegment;
        /// <summary>
        /// Set only through UpdateMoveTaskProperties; both start at 0, which gives no positions
        /// until the caller supplies them.
        /// </summary>
        private int _taskPosition;

        public bool IsRemovable { get { return this.TherapeuticTask.IsTaskRemovable; } }
        /// <summary>
        /// Cloning is refused for tasks in the configuration segment and for the task with this one
        /// fixed Id.
        /// </summary>
        public bool IsCloneable { get {
                if (this.TherapeuticTask.Parent.IsConfigurationSegment) return false;
                if (this.TherapeuticTask.Id == 0x91) return false;
                return true;
            } }

        // properties involved in the task move
        public bool IsMoveable { get { return this.PossiblePositions.Any(); } }

        /// <summary>
        /// PossiblePositions and IsMoveable are derived from this value, so they are notified here
        /// too; without that, bindings would keep stale lists.
        /// </summary>
        public int NumberOfTasksInSegment
        {
            get { return this._numberOfTasksInSegment; }
            set
            {
                this._numberOfTasksInSegment = value;
                this.RaisePropertyChanged("NumberOfTasksInSegment");
                this.RaisePropertyChanged("PossiblePositions");
                this.RaisePropertyChanged("IsMoveable");
            }
        }

        public int TaskPosition
        {
            get { return this._taskPosition; }
            set { this._taskPosition = value; this.RaisePropertyChanged("TaskPosition"); }
        }

        /// <summary>
        /// A new collection is built on every read, so it reflects the current size and localized
        /// labels.
        /// </summary>
        public ObservableCollection<string> PossiblePositions { get { return new ObservableCollection<string>(CreatePossibleTaskPositions(NumberOfTasksInSegment)); } }

        #endregion

        #region Constructor

        public WorkoutTemplateTTF(TherapeuticTask therapeuticTask, NavigationKeys key, PatientPanelInstance ppiToBeUsed = null, List<WebServicesClient.Server.ReportCategory> patientResults = null)
            : base(therapeuticTask, key, ppiToBeUsed, patientResults)
        {
            // Resolved once here; it supplies the localized "first" and "last" labels.
            this.dialogService = InstanceFactory.GetInstance<IDialogService>();
        }

        #endregion

        #region Methods

        public void UpdateMoveTaskProperties(int tasksInSegment, int taskPosition)
        {
            this.NumberOfTasksInSegment = tasksInSegment;
            this.TaskPosition = taskPosition;

            return;
        }

        /// <summary>
        /// Builds labels for every slot in the segment. For 4 tasks this gives first, 2, 3, last;
        /// for 2, first and last; for 0 or 1, an empty list, which makes IsMoveable false.
        /// </summary>
        private List<string> CreatePossibleTaskPositions(int numberOfTasksInSegment)
        {
            var result = new List<string>();

            if (numberOfTasksInSegment > 1)
            {
                result = new List<string>
                {
                    this.dialogService.GetText("first"),
                    this.dialogService.GetText("last")
                };

                if (numberOfTasksInSegment >= 3)
                {
                    // Range(2, n - 2) yields the middle slots 2 through n - 1, inserted at index 1
                    // between first and last.
                    List<int> numbers = Enumerable.Range(2, numberOfTasksInSegment - 2).ToList();
                    result.InsertRange(1, numbers.Select(n => n.ToString()));
                }
            }

            return result;
        }

        #endregion
    }
}
