/*
 * Carries an XML string to an editing view and back, with a flag that marks a cancelled edit.
 */
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using GalaSoft.MvvmLight.Messaging;

namespace Evvanor.VR.ViewModel.AppProducer
{
    public class ProductsModel
    {
        public bool CanceledEdit { get; set; }
        public string XString { get; set; }
    }
}
