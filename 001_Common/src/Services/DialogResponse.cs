/*
 * Answers a dialog can return, with Cancel fixed at 0; Ok and the uppercase names share the values
 * of their counterparts.
 */
namespace Evvanor.Common.Services
{
    public enum DialogResponse
    {
        Cancel = 0,
        No,
        None,
        OK,
        Yes,
        Retry,
        Custom,
        Modify,
        Negative,
        Positive,
        Proceed,
        Ok = OK,
        YES = Yes,
        NO = No,
        CANCEL = Cancel,
    }
}
