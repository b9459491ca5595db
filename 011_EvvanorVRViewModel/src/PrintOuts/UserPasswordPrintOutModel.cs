/*
 * Print-out model for a user's credentials that derives directly from the base print-out, with
 * every value fixed in the constructor. The owner institution fills the base header, and the print
 * date is taken at construction time. The optional owner full name decides whether the owner is
 * shown, and ExportData returns no sheet.
 */
using Evvanor.Common.Infrastructure;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using System;

namespace Evvanor.VR.ViewModel
{
    public class UserPasswordPrintOutModel : BasePrintOutModel
    {
        #region Properties

        public string LanguageId { get; }
        public User UserToPrint { get; }
        public string SubjectInstitution { get; }
        /// <summary>
        /// An empty owner name, which is the constructor's default, hides the owner, and any
        /// non-empty name shows it.
        /// </summary>
        public bool ShowOwnerFullName => !string.IsNullOrEmpty(_printOutOwner);

        #endregion


        #region Constructors and builders

        public UserPasswordPrintOutModel(User userToPrint, string subjectInstitution, string ownerInstitutionName, string ownerFullName = "")
        {
            LanguageId = userToPrint.Language;

            _institutionName = ownerInstitutionName;
            _printOutOwner = ownerFullName;            

            UserToPrint = userToPrint;
            isPortraitOrientation = true;
            SubjectInstitution = subjectInstitution;
            _printOutDate = DateTime.Now;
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
