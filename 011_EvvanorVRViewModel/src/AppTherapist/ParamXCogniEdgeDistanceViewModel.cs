/*
 * Edits an edge distance parameter through the ParamViewModel base. Beyond registration and
 * navigation forwarding, it adds only a sample and a typed accessor. Fake sets the bottom and left
 * distances of a parentless parameter to 10 and 30.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight;
using Evvanor.VR.ViewModel.Models;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamXCogniEdgeDistanceViewModel : ParamViewModel, IViewModel
    {
        #region Factory

        public static ParamXCogniEdgeDistanceViewModel Fake()
        {

            var fakeParam = new ParamXCogniEdgeDistance { Parent = null };
            // DistanceToBottom and DistanceToLeft are written through their Value members, so the
            // parameter has to create both itself.
            fakeParam.DistanceToBottom.Value = 10;
            fakeParam.DistanceToLeft.Value = 30;

            var model = new ParamXCogniEdgeDistanceViewModel
            {
                Model = new ParamModel
                {
                    IsModificationsAllowed = true,
                    Parameter = fakeParam
                }
            };

            return model;
        }

        #endregion

        #region Constructors


        public ParamXCogniEdgeDistanceViewModel() : base()
        {
            RegisterMe(this);
        }

        #endregion

        #region Navigation 

        #region IViewModel Interface Impelmentation

        /// <summary>
        /// Forwards the interface call to the base implementation.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key => Key;

        #endregion


        #endregion

        #region Private Members 

        /// <summary>
        /// Null when the model holds another parameter type; it throws if Model itself is null.
        /// </summary>
        private ParamXCogniEdgeDistance Param => Model.Parameter as ParamXCogniEdgeDistance;

        #endregion
    }
}
