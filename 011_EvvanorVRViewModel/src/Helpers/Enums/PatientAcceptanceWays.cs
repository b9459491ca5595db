/*
 * Ways a patient's acceptance is recorded: none, later, or by a given person.
 */
namespace Evvanor.VR.ViewModel.Helpers
{
    public enum PatientAcceptanceWays
    {
        None,
        Later,
        ByPatient,
        ByTherapist,
        ByLegalGuardian,
    }
}
