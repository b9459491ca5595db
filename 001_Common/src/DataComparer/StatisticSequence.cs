namespace Evvanor.Common.DataComparer
{
    /// <summary>
    /// Base class for statistics
    /// </summary>
    public class StatisticSequence
    {
        /// <summary>
        /// Just a sequence
        /// </summary>
        public ISequence Sequence { get; set; }
        
        /// <summary>
        /// Category of the statistic from Evvanor.VR.Shared.StatisticCategories
        /// </summary>
        public string CategoryId { get; set; }

        /// <summary>
        /// String as it can be stil 'EntityName:Property'
        /// </summary>
        public string Type { get; set; }

    }
}
