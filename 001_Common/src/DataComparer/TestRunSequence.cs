namespace Evvanor.Common.DataComparer
{
    /// <summary>
    /// Encapsulates Sequence into a class with name 
    /// </summary>
    public class TestRunSequence
    {
        /// <summary>
        /// Sequence with data to compare
        /// </summary>
        public ISequence Sequence { get; }
        /// <summary>
        /// Holds the name passed to the constructor unchanged.
        /// </summary>
        public string ColumnName { get; }

        /// <summary>
        /// New instance of this class,
        /// encapsulates Sequence into a class with name
        /// </summary>
        /// <param name="name">Name of the sequence (column name)</param>
        /// <param name="isequence">Sequence with data to compre</param>
        public TestRunSequence(string name, ISequence isequence)
        {
            ColumnName = name;
            Sequence = isequence;
        }
    }
}
