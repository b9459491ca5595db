/*
 * Holds a list of workout segments together with a flag for whether the group is selected; both
 * can be read and replaced freely.
 */
using Evvanor.VR.WebServicesClient.Server;
using System.Collections.Generic;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    class SegmentGroup
    {
        private List<WorkoutSegment> _segments;
        private bool _isGroupSelected = false;

        public List<WorkoutSegment> Segments { get => _segments; set => _segments = value; }
        public bool IsGroupSelected { get => _isGroupSelected; set => _isGroupSelected = value; }
    }
}
