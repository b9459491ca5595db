using System.Collections.Generic;

namespace Evvanor.Common.DataComparer
{
    /// <summary>
    /// A sequence of timed events that can be checked against another ISequence; similarity
    /// findings are read back through Report.
    /// </summary>
    public interface ISequence
    {
        /// <summary>
        /// Is this sequence similar to other sequence?
        /// </summary>
        /// <param name="iSequence">other sequence</param>
        /// <returns> true when other sequence is similar to this sequence, otherwise false</returns>
        bool IsSimilar(ISequence iSequence);

        /// <summary>
        /// Relative times of events in this sequence
        /// </summary>
        List<double> Time { get; }

        /// <summary>
        /// Hash of sequence
        /// </summary>
        string DescriptiveHash { get; }

        /// <summary>
        /// Object containing similarity report for this sequence
        /// </summary>
        Report Report { get; }
    }
}
