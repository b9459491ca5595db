/*
 * Wraps a ParamProtocol together with a cancel flag. The protocol reference is fixed at
 * construction and exposed read-only, although the protocol's own contents can still be changed
 * through it. GetXPtorocol turns it into a string.
 */
using Evvanor.VR.WebServicesClient.SharedLocal.Params;


namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamProtocolConfiguratorModel
    {


        #region Members
        private ParamProtocol _protocol;
        private bool _isCanceled;

        #endregion

        #region Ctors

        /// <summary>
        /// Starts with a new, empty protocol.
        /// </summary>
        public ParamProtocolConfiguratorModel()
        {
            _protocol = new ParamProtocol();
        }

        /// <summary>
        /// Stores the given reference as it is, without copying it.
        /// </summary>
        public ParamProtocolConfiguratorModel(ParamProtocol protocol)
        {
            _protocol = protocol;
        }
        #endregion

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

        public ParamProtocol Protocol
        {
            get
            {
                return _protocol;
            }
        }

        /// <summary>
        /// Calls Serialize on the protocol and converts the result with ToString.
        /// </summary>
        public string GetXPtorocol()
        {
            return Protocol.Serialize().ToString();
        }
    }
}
