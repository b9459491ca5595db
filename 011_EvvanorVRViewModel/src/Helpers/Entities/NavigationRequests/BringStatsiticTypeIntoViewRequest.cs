namespace Evvanor.VR.ViewModel.Helpers.Entities
{
    /// <summary>
    /// Request to bring a <see cref="Shared.StatisticTypeSettings"/> element into view by the specified statisticTypeId.
    /// </summary>
    public class BringStatsiticTypeIntoViewRequest
    {
        #region private memebers

        int _statisticTypeId;

        #endregion

        #region constructors

        public BringStatsiticTypeIntoViewRequest(int statisticTypeId)
        {
            _statisticTypeId = statisticTypeId;
        }

        #endregion

        #region public properties

        public int StatisticTypeId { get { return _statisticTypeId; } }

        #endregion
    }
}
