/*
 * Carries a segment id and a therapeutic task instance id as a request to bring that task into
 * view. Both values are fixed at construction and exposed read-only.
 */
using System;
using System.Linq;

namespace Evvanor.VR.ViewModel.Helpers.Entities
{
    /// <summary>
    /// Request to bring a direct ttf into view from another view
    /// </summary>
    public class BringTtfIntoViewRequest
    {
        #region private members

        Guid _therapeuticTaskInstanceId;
        Guid _segmentId;

        #endregion

        #region constructors

        /// <summary>
        /// Both arguments are Guids, segment first, so swapped arguments still compile.
        /// </summary>
        public BringTtfIntoViewRequest(Guid segmentId, Guid therapeuticTaskInstanceId)
        {
            _segmentId = segmentId;
            _therapeuticTaskInstanceId = therapeuticTaskInstanceId;
        }

        #endregion

        #region public properties

        public Guid TherapeuticTaskInstanceId { get { return _therapeuticTaskInstanceId; } }
        public Guid SegmentId { get { return _segmentId; } }

        #endregion
    }
}
