/*
 * Holds the instruction text being edited together with a cancel flag. The instruction editor
 * receives it by reference, so the editor and whoever passed it in see the same values.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamInstructionsConfiguratorModel
    {

        #region Members
        private string _instructions;
        private bool _isCanceled;
        private int _instructionsId;

        #endregion

        #region Ctors

        /// <summary>
        /// The optional id defaults to 0 when it is omitted.
        /// </summary>
        public ParamInstructionsConfiguratorModel(string instructions, int instructionsID = 0)
        {
            _instructionsId = instructionsID;
            _instructions = instructions;
        }
        #endregion


        public string Instructions
        {
            get
            {
                return _instructions;
            }
            set
            {
                _instructions = value;
            }
        }

        /// <summary>
        /// Starts false; the instruction editor sets it to true on Back and to false on Save.
        /// </summary>
        public bool IsCanceled
        {
            get
            {
                return _isCanceled;
            }
            set
            {
                _isCanceled = value;
            }
        }

    }
}
