/*
 * Exposes an accessory parameter to the parameter editing view through the shared ParamViewModel
 * base. It adds only a sample instance, registration and the navigation hooks. The constructor
 * registers the instance. Fake builds a model that allows modifications and holds an accessory
 * parameter with no parent.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamAccessoryViewModel : ParamViewModel, IViewModel
    {
        #region Factory

        public static ParamAccessoryViewModel Fake()
        {

            var fakeParam = new ParamAccessory { Parent = null, Subtype = AccessorySubtypes.MotionPlaform, SubtypeId = 0 };

            var model = new ParamAccessoryViewModel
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


        public ParamAccessoryViewModel() : base()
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
        private ParamAccessory Param => Model.Parameter as ParamAccessory;

        #endregion
    }
}
