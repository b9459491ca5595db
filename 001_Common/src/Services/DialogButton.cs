/*
 * Button sets a dialog can show, from standard OK, Yes and No combinations to task-specific sets;
 * Ok shares OK's value, so the two compare equal.
 */
namespace Evvanor.Common.Services
{
    public enum DialogButton
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel,

        AddDontAddCancel,
        SkipOverwriteCancel,
        OkMoreInfo,

        Show,
        FinishedTaskInfo,
        FinishedTaskEditWorkoutInfo,
        YesNoDontAskAgain,
        SynchronizeCancel,
        Cancel,
        NoToAllYesCancel,
        OkReturn,
        OkReturnModify,
        ProceedCancel,
        Ok = OK,
    }
}
