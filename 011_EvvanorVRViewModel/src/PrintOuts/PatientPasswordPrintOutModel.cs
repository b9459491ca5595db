/*
 * Print-out model for a patient's login details, fixed once in the constructor from the patient
 * record. The login is the patient ID, and the password and language come from the same record.
 * The therapist and patient are stored in inherited fields, with Patient reading the latter back.
 * The layout is portrait, and ExportData returns no sheet.
 */
using Evvanor.Common.Infrastructure;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;

namespace Evvanor.VR.ViewModel
{
    public class PatientPasswordPrintOutModel : PatientPrintedForTherapistPrintOutModel
    {
        #region Properties

        public string LanguageId { get;}
        public string PatientLogin { get; }
        public string PatientPassword { get; }
        public Patient Patient => _patientToPrint;
        public string AssignedTherapist { get; }

        #endregion


        #region Constructors and builders
        public PatientPasswordPrintOutModel(Therapist therapist, Patient patient, string assignedTherapist)
        {
            LanguageId = patient.Language;

            _therapistToPrint = therapist;
            _patientToPrint = patient;

            PatientLogin = patient.ID;
            PatientPassword = patient.Password;
            AssignedTherapist = assignedTherapist;

            isPortraitOrientation = true;
        }
        #endregion


        #region Methods

        public override IExcelSheet ExportData()
        {
            return null;
        }

        #endregion

    }
}
