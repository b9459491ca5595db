/*
 * Carries a config id together with its statistic type id as a request to show that config. Both
 * values are fixed at construction and exposed read-only.
 */
namespace Evvanor.VR.ViewModel.Helpers.Entities
{
    /// <summary>
    /// Request to bring a config <see cref="StatisticConfigTypeViewModel"/> element into view.
    /// </summary>
    public class BringConfigIntoViewRequest
    {
        #region private memebers

        string _configId;
        int _statisticTypeId;

        #endregion

        #region constructors

        /// <summary>
        /// Takes the config id first and the statistic type id second.
        /// </summary>
        public BringConfigIntoViewRequest(string configId, int statisticTypeId)
        {
            _configId = configId;
            _statisticTypeId = statisticTypeId;
        }

        #endregion

        #region public properties

        public string ConfigId { get { return _configId; } }
        public int StatisticTypeId { get { return _statisticTypeId; } }

        #endregion
    }
}
