/*
 * Bundles a workout template with the context for using it: patient panel instance, owner type and
 * id, preplay duration, selection targets, player count and patient results. The template, preplay
 * duration, selection targets, player count, results and CanceledEdit can change after
 * construction; the panel instance, owner and owner id cannot.
 */
using Evvanor.VR.WebServicesClient.Server;
using System.Collections.Generic;
using System;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class WorkoutTemplateModel
    {
        private WorkoutTemplate _workoutTemplate = null;
        private PatientPanelInstance _patientPanelInstanceToBeUsed = null;
        private UserType _owner;
        private string _ownerId = "";
        /// <summary>
        /// These two are never set in the constructor, so the index starts at 0 and the task id at
        /// Guid.Empty.
        /// </summary>
        private int _segmentIndexToBeSelected;
        private Guid _taskIdToBeSelected;
        private PreplayDurationPreset _preplayDuration;
        private int _numberOfPlayers;

        private List<ReportCategory> _patientResults;

        public WorkoutTemplateModel(WorkoutTemplate workoutTemplate, PatientPanelInstance patientPanelInstanceToBeUsed, UserType owner,
            string ownerId = "", PreplayDurationPreset preplayDuration = PreplayDurationPreset.NoPreplay,
            List<ReportCategory> patientResults = null)            
        {
            this._workoutTemplate = workoutTemplate;
            this._patientPanelInstanceToBeUsed = patientPanelInstanceToBeUsed;
            this._owner = owner;
            this._ownerId = ownerId;
            this._preplayDuration = preplayDuration;
            // Every new instance starts with 1 player, because there is no constructor parameter
            // for it; the count changes only through NumberOfPlayers.
            this._numberOfPlayers = 1;
            this._patientResults = patientResults;
        }

        public bool CanceledEdit { get; set; }

        public WorkoutTemplate WorkoutTemplate
        {
            get
            {
                return _workoutTemplate;
            }

            set
            {
                _workoutTemplate = value;
            }
        }

        public PreplayDurationPreset PreplayDuration
        {
            get
            {
                // With no template the result is NoPreplay. A dementia template yields
                // Part1Minute30 whatever was stored, and any other template returns the value
                // passed in or last set.
                if (_workoutTemplate != null)
                {
                    return _workoutTemplate.IsDementiaTemplate ? PreplayDurationPreset.Part1Minute30 : _preplayDuration;
                }
                return PreplayDurationPreset.NoPreplay;
            }
            set
            {
                // The value is stored even while a dementia template overrides it, so it takes
                // effect again once a non-dementia template is assigned.
                _preplayDuration = value;
            }
        }

        public PatientPanelInstance PatientPanelInstanceToBeUsed { get { return _patientPanelInstanceToBeUsed; } }
        public UserType Owner { get { return _owner; } }
        public int SegmentIndexToBeSelected { get { return _segmentIndexToBeSelected; } set { _segmentIndexToBeSelected = value; } }
        public string OwnerId { get { return _ownerId; } }
        public Guid TaskIdToBeSelected { get { return _taskIdToBeSelected; } set { _taskIdToBeSelected = value; } }
        public int NumberOfPlayers { get { return _numberOfPlayers; } set { _numberOfPlayers = value; } }

        public List<ReportCategory> PatientResults
        {
            get { return _patientResults; }
            set { _patientResults = value; }
        }
    }
}
