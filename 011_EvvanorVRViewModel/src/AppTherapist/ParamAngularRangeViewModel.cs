/*
 * Edits an angular range parameter through the ParamViewModel base. The class itself only
 * registers, forwards the navigation hooks and provides a sample. Fake gives the parameter a
 * parent task because, as the note on that line says, the control mode is looked up through it.
 */
using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight;
using System;
using System.Linq;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamAngularRangeViewModel : ParamViewModel, IViewModel
    {

        #region Factory

        public static ParamAngularRangeViewModel Fake()
        {
            var fakeParam = new ParamAngularRange
            {
                Parent = new TherapeuticTask(new WorkoutSegment(null, new Device(HardwareType.Other), new Guid()), 100, 0, -1, -1, null) { ControlModeId = 7 } // to avoid error asignment from SWIP UI control mode is nedeed on parens as it serach inside static catalog list instance
            };
            // The sample range starts as 0 to 360.
            fakeParam.Range.Min = 0;
            fakeParam.Range.Max = 360;
            fakeParam.Range.Min = 0;
            fakeParam.Range.Min = 360;

            var model = new ParamAngularRangeViewModel()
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


        /// <summary>
        /// Registers with RegisterMe; Model is assigned afterwards by the caller, as Fake does
        /// through an object initializer.
        /// </summary>
        public ParamAngularRangeViewModel() : base()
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
    }
}
