namespace Evvanor.VR.ViewModel.AppTherapist
{
    /// <summary>
    /// Enum that describes the ways in which it is possible to run automated tests on game assembly
    /// </summary>
    public enum TestRunningOptions
    {
        /// <summary>
        /// Values are implicit from 0; inserting a member shifts every number after it.
        /// </summary>
        RunAll,
        RunSelected,
        RunFailed,
        RunTestsWithRecordedData,
        RunTestsWithoutRecordedData,
        RunFirstInSubcategory,
    }
}
