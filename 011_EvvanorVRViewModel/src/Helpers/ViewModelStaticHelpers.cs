/*
 * Adds an extension method that reports whether a patient matches a search filter on name, ID or
 * either external ID.
 */
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Linq;

namespace Evvanor.VR.ViewModel.Helpers
{
    public static class ViewModelStaticHelpers 
    {
        public static bool SearchPatient(this PatientLight patient, string filter)
        {
            var newName = patient.LastName + " " + patient.FirstName;
            // Each field is lower-cased but the filter is not, so an upper-case filter matches
            // none of them. ID is compared with case kept. ExtId and ExtId2 may be null.
            if (patient.FullName.ToLower().Contains(filter) || newName.ToLower().Contains(filter)
                || patient.ID.Contains(filter) || (patient.ExtId != null && patient.ExtId.ToLower().Contains(filter))
                || (patient.ExtId2 != null && patient.ExtId2.ToLower().Contains(filter)))
                return true;

            return false;
        }
    }
}
