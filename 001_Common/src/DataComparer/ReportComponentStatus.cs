namespace Evvanor.Common.DataComparer
{
    public enum ReportComponentStatus
    {
        // **************** Component Status ********************
        None,        // component has not been checked yet
        OK,          // component file is exist, has been checked and the status is ok
        Failed,      // component file is exist, has been checked and the status is failed
        // ******************** End Status **********************

        // **************** Exceptions :( ********************
        CanceledFailed, // Failed but canceled, so it OK :)
        FailedDetails,  // for reporting purposes :)

        // the test player's names for OK
        SUCCESS = OK,
        Passed = OK
    }
}
