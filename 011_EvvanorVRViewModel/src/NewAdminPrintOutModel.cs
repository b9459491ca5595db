/*
 * Print-out model for a newly created admin account. It extends the user/password print-out with
 * the therapist password given at construction. The login is derived from the printed user's ID
 * through Therapist.GetDefaultTherapistId each time it is read.
 */
using System;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.Common;
using ClosedXML.Excel;
using Evvanor.VR.WebServicesClient;
using Evvanor.Common.Services;
using OxyPlot;
using Evvanor.VR.ViewModel.PrintOuts.Helpers;

namespace Evvanor.VR.ViewModel
{
    public class NewAdminPrintOutModel : UserPasswordPrintOutModel
    {
        public NewAdminPrintOutModel(User userToPrint, String subjectInstitution, string ownerInstitutionName, string therapistPassword, string ownerFullName = "") 
            : base(userToPrint, subjectInstitution, ownerInstitutionName, ownerFullName)
        {
            TherapistPassword = therapistPassword;
        }

        public string TherapistPassword { get; }

        public String TherapistLogin { get { return Therapist.GetDefaultTherapistId(UserToPrint.ID); } }
    }
}
